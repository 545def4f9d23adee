/*
 * Computes and stores a price for each commercial line of a profile. The price is the sum, over
 * the profile's exams in that line, of each exam's current default-rate price minus the exam's
 * percentage of it, truncated to two decimals. StorePriceProfile finds the profile's commercial
 * lines, loads the exams for each line, looks up one price per exam, and adds and saves one
 * ProfilePrices row per line. StorePriceProfileByExams finds every profile that contains any of
 * the given exams and runs StorePriceProfile once for each distinct profile.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading.Tasks;
using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Entities;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class ProfilePricesService : IProfilePriceService
    {
        private readonly DbContextKernel _context;
        private readonly ISamplingService _samplingService;
        public ProfilePricesService(DbContextKernel context , ISamplingService samplingService)
        {
            _context = context;
            _samplingService = samplingService;
        }

        public async Task<int> StorePriceProfile(int id_profile)
        {
            // Grouping by commercial line and keeping only the key yields each line id once, as
            // long as the profile has at least one exam in that line.
            var listCommercialLinesByProfile = await _context.ProfileExamCommercialLines
                .Include(x => x.ProfileExam)
                .Where(x => x.ProfileExam.id_profile == id_profile)
                .GroupBy(x => x.id_commercial_line)
                .Select(x => x.Key)
                .ToListAsync();


            double totalPrice;
            double totalPricePercent;

            double sumTotalPrice;

            decimal price;
            int id_profile_price = 0;

            // Awaited before any pricing; no result from this call is used here.
            await _samplingService.GetSamplingFromProfile(id_profile);


            foreach (int commercialLine in listCommercialLinesByProfile)
            {

                sumTotalPrice = 0;


                var exams = await _context.ProfileExamCommercialLines
                    .Include(x => x.ProfileExam)
                    .ThenInclude(x => x.Exam)
                    .Where(x => x.id_commercial_line == commercialLine)
                    .Where(x => x.ProfileExam.id_profile == id_profile)
                    .ToListAsync();

                foreach (ProfileExamCommercialLines exam in exams)
                {
                    // Takes the first matching price with no ordering: the price must be on a
                    // default rate for this line and valid now, where a null "to" means no end
                    // date. If nothing matches, the result is 0, so the exam adds nothing to the
                    // sum.
                    price = await _context.Price
                        .Where(x => x.id_exam == exam.ProfileExam.id_exam)
                        .Where(x => x.Rate.id_commercial_line == exam.id_commercial_line)
                        .Where(x => x.from <= DateTime.Now && (x.to == null || x.to.Value >= DateTime.Now))
                        .Where(x => x.Rate.default_rate == true)
                        .Include(x => x.Rate)
                        .Select(x => x.price)
                        .FirstOrDefaultAsync();



                    totalPrice = Convert.ToDouble(price);
                    totalPricePercent = totalPrice * Convert.ToDouble(exam.percentage) / 100;

                    // Truncation cuts digits rather than rounding. For example, a price of 150 at
                    // 15 percent gives 22.5, the difference is 127.5, and that is what is added;
                    // 10.456 would become 10.45.
                    totalPricePercent = Math.Truncate(totalPricePercent * 100) / 100;

                    double diff = totalPrice - totalPricePercent;

                    diff = Math.Truncate(diff * 100) / 100;

                    sumTotalPrice += diff;
                }

                try
                {
                    ProfilePrices profilePrices = new ProfilePrices
                    {
                        id_profile = id_profile,
                        id_commercial_line = commercialLine,
                        price = Convert.ToDecimal(sumTotalPrice)
                    };

                    _context.ProfilePrices.Add(profilePrices);
                    // Saving inside the loop makes each row's generated id available right away.
                    // Each call only adds rows and never updates existing ones.
                    await _context.SaveChangesAsync();
                    id_profile_price = profilePrices.id_profile_price;
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // The id of the last line's row; 0 when the profile has no exam assigned to any
            // commercial line, so no row is stored.
            return id_profile_price;
        }

        public async Task StorePriceProfileByExams(List<int> ids_exam)
        {
            List<int> tempIdProfile = new List<int>();

        
            foreach(int exam in ids_exam)
            {
                var temp = await _context.ProfileExams
                    .Where(x => x.id_exam == exam)
                    .Select(x => x.id_profile)
                    .ToListAsync();

                tempIdProfile.AddRange(temp.Select(x => (int)x));
            }



            // A profile that contains several of the given exams is repriced only once.
            List<int> ids_profiles = tempIdProfile.Distinct().ToList();


            foreach(int profile in ids_profiles)
            {
                // Profiles are processed one after another on the same context, and the returned
                // ids are not used.
                await this.StorePriceProfile(profile);
            }
        }
    }
}
