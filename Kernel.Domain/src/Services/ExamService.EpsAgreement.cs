/*
 * Looks up the active agreement that sets the coverage percentage of one exam for a company, or
 * for a doctor when the company id is 0. Non-global agreements are tried first. A global agreement
 * is used only when no non-global agreement covers the exam, or when no non-global agreement
 * exists at all. The chosen agreement and test range fill one ValidateAgreement, which keeps its
 * default values when nothing matches.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.DTO.Configuration.Agreement;
using System.Drawing.Imaging;
namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        public async Task<ValidateAgreement> GetEpsConvenioHealthParams(int id_company, int id_doctor, int id_exam)
        {
            ValidateAgreement result = new ValidateAgreement();
            // Keeps agreements whose is_global is default or false, whose status is true and whose
            // validity has not passed. Tests and their ranges are loaded eagerly because the loops
            // below read them in memory.
            var exist = await _context.Agreements.Where(x => (id_company != 0 ? x.id_company == id_company : x.id_doctor == id_doctor) && (x.is_global == default || x.is_global == false)
                && x.status == true && x.validity >= DateTime.Now).Include(x => x.AgreementTests).ThenInclude(x => x.AgreementTestRanges).ToListAsync();
            if (exist.Count > 0)
            {
                // Set once a non-global agreement supplies a range; it decides whether the global
                // lookup runs.
                bool exi = false;
                // There is no break, so every matching agreement overwrites result and the last
                // one in query order wins. For example, if agreements A and B both cover the exam,
                // B's values are returned.
                foreach (var item in exist)
                {
                    var test_r = item.AgreementTests.Where(x => x.id_test == id_exam).FirstOrDefault();
                    if (test_r != null)
                    {
                        // Takes the range with the smallest max. A test with no ranges is skipped.
                        var r = test_r.AgreementTestRanges.OrderBy(x => x.max).FirstOrDefault();
                        if (r != null)
                        {
                            result.id_agreement = item.id_agreement;
                            result.id_agreement_test_range = r.id_agreement_test_ranges;
                            result.contract_number = item.contract_number;
                            result.is_global = false;
                            result.auto_reedem = true;
                            result.percentage = r.percentage;
                            result.is_pay_for_company = item.is_pay_for_company;
                            result.required_invoice_company = item.required_invoice_company;
                            exi = true;
                        }
                    }
                }
                if (!exi)
                {
                    // Here validity must be strictly later than now, unlike in the other two
                    // queries, and only the first matching global agreement is read.
                    var global_e = await _context.Agreements.Where(x => (id_company != 0 ? x.id_company == id_company : x.id_doctor == id_doctor) && x.is_global == true
                        && x.status == true && x.validity > DateTime.Now).Include(x => x.AgreementTests).ThenInclude(x => x.AgreementTestRanges).FirstOrDefaultAsync();
                    if (global_e != null)
                    {
                        var test = global_e.AgreementTests.Where(x => x.id_test == id_exam).FirstOrDefault();
                        // A global agreement that lacks the exam, or whose test has no ranges,
                        // leaves result untouched.
                        if (test != null && test.AgreementTestRanges.Any())
                        {
                            var range_order = test.AgreementTestRanges.OrderBy(x => x.max);
                            result.id_agreement = global_e.id_agreement;
                            result.id_agreement_test_range = range_order.First().id_agreement_test_ranges;
                            result.contract_number = global_e.contract_number;
                            result.percentage = range_order.First().percentage;
                            result.is_global = true;
                            result.auto_reedem = true;
                            result.is_pay_for_company = global_e.is_pay_for_company;
                            result.required_invoice_company = global_e.required_invoice_company;
                        }
                    }
                }
            }
            else
            {
                // Reached only when no non-global agreement was found. Keeps the first agreement
                // whose is_global differs from its default.
                var pl = await _context.Agreements.Where(x => (id_company != 0 ? x.id_company == id_company : x.id_doctor == id_doctor) && x.is_global != default
                    && x.status == true && x.validity >= DateTime.Now).Include(x => x.AgreementTests).ThenInclude(x => x.AgreementTestRanges).FirstOrDefaultAsync();
                if (pl != null)
                {
                    var test = pl.AgreementTests.Where(x => x.id_test == id_exam).ToList();
                    foreach (var item in test)
                    {
                        // Each range overwrites the one before, so the values come from the last
                        // range of the last matching test in load order, not from the range with
                        // the lowest max.
                        foreach (var r in item.AgreementTestRanges)
                        {
                            result.id_agreement = pl.id_agreement;
                            result.contract_number = pl.contract_number;
                            result.id_agreement_test_range = r.id_agreement_test_ranges;
                            result.percentage = r.percentage;
                            result.is_global = true;
                            result.auto_reedem = true;
                            result.is_pay_for_company = pl.is_pay_for_company;
                            result.required_invoice_company = pl.required_invoice_company;
                        }
                    }
                }
            }
            // When no agreement applies, callers get a ValidateAgreement with auto_reedem and
            // every other field left unset.
            return result;
        }
    }
}
