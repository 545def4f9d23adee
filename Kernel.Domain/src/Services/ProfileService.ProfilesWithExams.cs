/*
 * Builds every profile with its exams and a price per commercial line. One query loads each
 * profile with its exams sorted by print position, each exam named as name followed by code in
 * parentheses. All commercial lines are then loaded, and each profile-and-line pair runs one more
 * query on the shared _context. Non-curve profiles get their latest stored price. Curve profiles
 * instead take the sampling curve of the price row valid now, under a rate with no branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.Profiles;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public partial class ProfileService : IProfileService
    {
        /// <summary>
        /// Awaits each query in turn, so the extra round trips grow as profiles times lines: 10
        /// profiles and 3 commercial lines cost 30 price lookups after the two list queries.
        /// </summary>
        public async Task<List<ProfileViewModel>> ListProfilesWithExams()
        {
            var profileList = await _context.Profiles
                                            .Include(p => p.ProfileExams)
                                            .Select(p => new ProfileViewModel
                                            {
                                                id_profile = p.id_profile,
                                                name = p.name,
                                                abbreviation = p.abbreviation,
                                                code = p.code,
                                                is_critic = p.is_critic,
                                                is_curve = p.is_curve,
                                                ProfileExams = p.ProfileExams.OrderBy(p => p.position_print).Select(pe => new ProfileExamViewModel
                                                {
                                                    id_profile_exam = pe.id_profile_exam,
                                                    id_exam = pe.id_exam,
                                                    name = $"{pe.Exam.name}({pe.Exam.code})"
                                                }).ToList()
                                            }).ToListAsync();
            // Loaded once and reused for every profile; its order sets the order of each profile's
            // price entries.
            List<CommercialLine> listCommercialLine = await _context.CommercialLine.ToListAsync();

            foreach (var profile in profileList)
            {
                // A new list for each profile; only the non-curve branch adds to it, so a curve
                // profile ends with an empty price list.
                List<PriceProfileViewModel> listPriceProfile = new List<PriceProfileViewModel>();

                foreach (var commercialLine in listCommercialLine)
                {
                    //obtenemos el precio del perfil para la linea comercial
                    if (profile.is_curve == false)
                    {
                        // Newest created_at wins: rows of 100 and then 120 for the same line give
                        // 120.
                        var result = await _context.ProfilePrices
                                                    .Where(pp => pp.id_commercial_line == commercialLine.id_commercial_line)
                                                    .Where(pp => pp.id_profile == profile.id_profile)
                                                    .OrderByDescending(x => x.created_at)
                                                    .FirstOrDefaultAsync();

                        // A missing price still adds an entry with price 0, so each non-curve
                        // profile has exactly one entry per commercial line.
                        listPriceProfile.Add(new PriceProfileViewModel
                        {
                            commercial_name = commercialLine.long_name,
                            price = (double)(result == null ? 0 : Convert.ToDouble(result.price))
                        });
                    }
                    else
                    {
                        //Buscamos la tabla de precios vigente
                        var validProfileGeneral = await _context.Price.Include(x => x.Rate)
                                                                        .Where(x => x.Rate.id_commercial_line == commercialLine.id_commercial_line
                                                                        && x.Rate.id_branch == null && x.id_profile == profile.id_profile
                                                                        && x.from <= DateTime.Now && (x.to == null || x.to >= DateTime.Now))
                                                                        .FirstOrDefaultAsync();

                        //obtenemos la curva
                        if (validProfileGeneral != null)
                        {
                            // Curve rows are taken only from the matched price row; if no row is
                            // valid at DateTime.Now, this line adds nothing for the profile.
                            var curveList = await _context.ProfileCurvePrices.Where(x => x.id_price == validProfileGeneral.id_price)
                                                                             .Select(x => new ListCurvesProfileViewModel
                                                                             {
                                                                                 id_profile_curve_price = x.id_profile_curve_price,
                                                                                 name_commercial_line = commercialLine.long_name,
                                                                                 number_sampling = x.number_sampling,
                                                                                 price = (decimal)x.price
                                                                             }).ToListAsync();

                            // Each commercial line with curves replaces the previous list, so the
                            // profile keeps only the curves of the last such line in load order.
                            // An empty result leaves any earlier list in place.
                            if (curveList.Count > 0)
                            {
                                profile.CurveProfileViewModel = curveList;
                            }
                        }
                    }
                }
                //Incluimos la lista de precios
                profile.PriceProfileViewModel = listPriceProfile;
            }

            // Profiles come back in the order the first query returned them, with both price
            // properties filled in.
            return profileList;
        }
    }
}
