/*
 * Reads profile configuration data through a new DbContextKernel created and disposed inside each
 * call. List returns every profile, sorted by name, with only its id and name. ProfileById
 * assembles one profile's detail. It includes one or more price rows per commercial line, with a
 * zero placeholder for lines that have no rows. It also includes the profile's production cost,
 * the profit percentage, its sampling exams and its name. In both methods, errors are caught and
 * thrown on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Data;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Kernel.Domain.Interfaces;
using Kernel.Domain.DTO.Configuration.Profiles;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public partial class ProfileService : IProfileService
    {
        /// <summary>
        /// Sorting and the projection to id and name run in the database query, so only those two
        /// columns are read; an empty table yields an empty list.
        /// </summary>
        public async Task<List<ProfileViewModel>> List() 
        {
            try
            {
                // The context is local to this call and disposed when the block ends.
                using (var dbContext = new DbContextKernel())
                {
                    List<ProfileViewModel> profiles = new List<ProfileViewModel>();
                    profiles = await dbContext.Profile.OrderBy(o=>o.profile_name).Select(profile => new ProfileViewModel 
                    {
                        id_profile = profile.id_profile,
                        profile_name = profile.profile_name
                    }).ToListAsync();

                    return profiles;
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the detail view for one profile id from several separate queries on the same
        /// context.
        /// </summary>
        public async Task<ProfileViewModelById> ProfileById(int id_profile)
        {
            try
            {
                using (var dbContext = new DbContextKernel())
                {
                // Every commercial line is loaded so that each one is represented in the result,
                // whether or not this profile has prices on it.
                var list_line = await dbContext.CommercialLine.ToListAsync();

                List<ListProfileExamCommercialLines> listExamLine = new List<ListProfileExamCommercialLines>();

                foreach(var item in list_line)
                {
                    // One query per commercial line, filtered by both the profile and that line.
                    var list = await dbContext.ProfileExamCommercialLine.Where(s => s.id_profile == id_profile && s.id_commercial_line == item.id_commercial_line)
                    .Select(x => new ListProfileExamCommercialLines{
                        id_profile_exam_commercial_line = x.id_profile_exam_commercial_line,
                        id_commercial_line = x.id_commercial_line,
                        id_exam = x.id_exam,
                        id_exam_production_cost = x.id_exam_production_cost,
                        price = x.price
                    }).ToListAsync();

                    if (list.Count > 0)
                    {
                        listExamLine.AddRange(list);
                    }
                    else
                    {
                        // Placeholder row with zero ids and price, keeping one entry per line.
                        // Example: three lines where the first has two rows and the others none
                        // give four entries.
                        ListProfileExamCommercialLines profile = new ListProfileExamCommercialLines();
                        profile.id_profile_exam_commercial_line = 0;
                        profile.id_commercial_line = item.id_commercial_line;
                        profile.id_exam = 0;
                        profile.id_exam_production_cost = 0;
                        profile.price = 0 ;

                        listExamLine.Add(profile);
                    }
                }

                // Only the first matching cost row is used; when none exists, a zero cost with id
                // 0 is returned below.
                var examProductionCosts = await dbContext.ExamProductionCost.FirstOrDefaultAsync(o => o.id_profile == id_profile);
                var profitTestPercentage = await dbContext.ProfitTestPercentages.FirstOrDefaultAsync(o => o.id_profile == id_profile);
                // The inner query picks the highest id_profit_percentage, so this loads the newest
                // general percentage row.
                var profitPercentage = await dbContext.ProfitPercentage.FirstOrDefaultAsync(o => o.id_profit_percentage == dbContext.ProfitPercentage.OrderByDescending(o => o.id_profit_percentage).Select(o => o.id_profit_percentage).FirstOrDefault());
                var sampligExam = await dbContext.SamplingExam.Where(o=>o.id_profile == id_profile).ToListAsync();


                // A profile-specific percentage from ProfitTestPercentages takes precedence;
                // otherwise the newest general percentage is used.
                ProfileViewModelById profileViewModelById = new ProfileViewModelById{
                    percentaje =  profitTestPercentage == null ? profitPercentage.percentage : profitTestPercentage.percentage,
                    profile_name = dbContext.Profile.FirstOrDefault(o=>o.id_profile == id_profile).profile_name,
                    exam_production_cost = examProductionCosts == null ? 
                    new ProfileExamProductionCost { id_exam_production_cost = 0, cost = 0} 
                    : new ProfileExamProductionCost { id_exam_production_cost = examProductionCosts.id_profile_exam_production_cost, cost = examProductionCosts.cost},
                    sampling_exam = sampligExam.Select(x => new ProfileSamplingExam {
                        id_sampling_exam = x.id_sampling_exam,
                        quantity = x.quantity
                    }).ToList(),
                    profile_exam_commercial_line = listExamLine
                };

                return profileViewModelById;
            }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
    }
}
