/*
 * Builds the microbiology sampling diary for an inclusive date range. It selects quotes flagged as
 * micro with a sample check whose sample date falls in the range and whose used_at is still empty.
 * Each quote becomes one row holding its id, code, sample day and client: the patient's full name,
 * or the company's name plus contact details from its default business name. Each row also carries
 * the count of the quote's sample types with status 1. Every quote runs its own queries for the
 * client and for the samples.
 */
using Kernel.Domain.DTO.Configuration.Micro.Quoter;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services.Micro
{
    public partial class QuoterDeterminationsService : IQuoterDeterminationsService
    {
        public async Task<List<ItemDiary>> ListQuoter(string date1, string date2)
        {
            var fecha_inicio = DateTime.Parse(date1);
            // The end bound is the last tick of date2's day, so a date2 carrying any time of day
            // still covers that whole day; date1 keeps whatever time it carries.
            var fecha_fin = DateTime.Parse(date2).Date.AddDays(1).AddTicks(-1);

            var list = new List<ItemDiary>();
            var quotes = await _context.Quoter.Where(x => x.is_micro == true && x.check_sample == true).Where(x => x.date_sample >= fecha_inicio && x.date_sample <= fecha_fin && x.used_at == null).ToListAsync();
            foreach (var item in quotes)
            {
                var itemDiary = new ItemDiary()
                {
                    id_quoter = item.id_quoter,
                    date_sampling = DateTime.Parse(item.date_sample.ToString()).ToString("yyyy-MM-dd"),
                    code = item.code
                };

                // A quote without a patient is taken to belong to a company.
                if (item.id_patient != null)
                {
                    itemDiary.id_patient = (int)item.id_patient;
                    var patient = await _context.Patients.Where(x => x.id_patient == item.id_patient).FirstOrDefaultAsync();
                    if (patient != null)
                    {
                        // Name parts are joined with single spaces in the order name, paternal
                        // surname, maternal surname.
                        itemDiary.name_patient = patient.name + " " + patient.paternal_surname + " " + patient.maternal_surname;
                    }
                }
                else
                {
                    itemDiary.id_company = (int)item.id_company;
                    var company = await _context.Company.Include(x => x.CompanyBusinessName).Where(x => x.id_company == item.id_company).FirstOrDefaultAsync();
                    if (company != null)
                    {
                        // The company's default business name supplies the contact details; if
                        // none is marked default, the contact details are left empty.
                        var businessName = company.CompanyBusinessName.Where(x => x.is_default == true).FirstOrDefault();

                        itemDiary.name_company = company.name;
                        if (businessName != null)
                        {
                            itemDiary.phone = businessName.phone;
                            itemDiary.address = businessName.address;
                            itemDiary.colony = businessName.colony;
                            itemDiary.cp = businessName.cp;
                        }
                    }
                }

                // Only sample rows with status 1 are counted; a quote with none gets no_samples of
                // zero but is still listed.
                var samples = await _context.QuoterTypeSamples.Where(x => x.id_quoter == item.id_quoter && x.id_estatus == 1).ToListAsync();
                itemDiary.no_samples = samples.Count();
                list.Add(itemDiary);
            }
            return list;
        }
    }
}
