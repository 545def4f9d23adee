/*
 * Part of ExamService that works with work order exam results and company discount agreements
 * through the EF Core context `_context`. One method overwrites range and alert references on a
 * stored analyte result. One returns the imaging document of an exam's latest result. One picks a
 * discount agreement and range for a company's exam or profile, first from its non-global
 * agreements and then from a global one. The first two throw KernelNotFoundException when a row in
 * their chain is missing, while the agreement lookup returns an unfilled ValidateAgreement when
 * nothing matches.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Walks from work order exam to its result to the analyte row, failing with a different
        /// not-found message at each missing step. It then overwrites only the fields the model
        /// supplies, so zero IDs or an empty text-alert list leave stored values as they were. One
        /// SaveChangesAsync persists the tracked changes.
        /// </summary>
        public async Task UpdateHistoricInAnalyte(UpdateHistoricInAnalyte model)
        {
            var work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == model.id_work_order_exam).FirstOrDefaultAsync();
            if (work_order_exam is null)
            {
                throw new KernelNotFoundException($"No se ha encontrado la admisión");
            }
            // Takes the first matching result with no ordering, unlike GetResultFileImagenology,
            // which picks the highest result id.
            var work_order_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == work_order_exam.id_work_order_exam).FirstOrDefaultAsync();
            if (work_order_exam_result is null)
            {
                throw new KernelNotFoundException($"No se ha capturado un resultado");
            }
            var analyte_result = await _context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == work_order_exam_result.id_work_order_exam_result).Where(x => x.id_analyte == model.id_analyte).FirstOrDefaultAsync();
            if (analyte_result is null)
            {
                throw new KernelNotFoundException($"No se ha encontrado el analito");
            }

            if (model.id_analyte_age_gender_range > 0)
            {
                analyte_result.id_analyte_age_gender_range = model.id_analyte_age_gender_range;
            }

            if (model.id_analyte_number_alert > 0)
            {
                analyte_result.id_analyte_number_alert = model.id_analyte_number_alert;
            }

            // Count is read directly, so model.ids_analyte_text_alert must not be null. The IDs
            // are stored as bracketed text; for example, 3 and 7 become "[3, 7]".
            if (model.ids_analyte_text_alert.Count > 0)
            {
                analyte_result.ids_analyte_text_alerts = $"[{string.Join(", ", model.ids_analyte_text_alert)}]";
            }

            await _context.SaveChangesAsync();
        }

        public async Task<string> GetResultFileImagenology(int id_exam, int id_work_order_exam)
        {
            var response = "";

            // Confirms the exam belongs to the given work order before any result is looked up.
            if (await _context.WorkOrderExam.Where(x => x.id_exam == id_exam && x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync() is not null)
            {
                // Ordering by id descending makes FirstOrDefaultAsync return the result with the
                // highest id for this exam and work order pair.
                var get_work_order_exam_result = await _context.WorkOrderExamResult.OrderByDescending(x => x.id_work_order_exam_result).Where(x => x.id_exam == id_exam && x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();

                if (get_work_order_exam_result is not null)
                {
                    var document = await _context.WorkOrderExamImagenology.Where(x => x.id_work_order_exam_result == get_work_order_exam_result.id_work_order_exam_result).FirstOrDefaultAsync();

                    if (document is not null)
                    {
                        response = document.document;
                    }
                    else
                    {
                        // A result row without an imaging document gets the same message as having
                        // no result at all, so callers cannot tell the two cases apart.
                        throw new KernelNotFoundException($"No se ha capturado un resultado");
                    }
                }

                else
                {
                    throw new KernelNotFoundException($"No se ha capturado un resultado");
                }
            }
            else
            {
                throw new KernelNotFoundException($"No se ha encontrado la admisión");
            }

            return response;
        }

        /// <summary>
        /// When type is exactly "Exam", examProfile is matched against id_exam, and any other
        /// string matches id_profile. If no agreement covers the test, the returned object keeps
        /// its default values.
        /// </summary>
        public async Task<ValidateAgreement> GetAgreementFromCompany(int id_company, int examProfile, string type)
        {
            var agreement_available = new ValidateAgreement();

            // Candidates are the company's non-global agreements (is_global null or false) that
            // are active and not yet expired. Their tests and ranges are eagerly loaded for the
            // in-memory search below.
            var agreements = await _context.Agreements.Where(x => x.id_company == id_company).Where(x => x.is_global == null || x.is_global == false).Where(x => x.status == true).Where(x => x.validity > DateTime.Now).Include(x => x.AgreementTests).ThenInclude(x => x.AgreementTestRanges).ToListAsync();
            bool available = false;

            if (agreements.Count > 0)
            {
                AgreementTest val = new AgreementTest();

                // The loop does not stop at a match, so a later matching agreement overwrites an
                // earlier one. The last match in query order wins.
                foreach (var agreement in agreements)
                {
                    if (type == "Exam")
                    {
                        val = agreement.AgreementTests.Where(x => x.id_exam == examProfile).FirstOrDefault();
                    }
                    else
                    {
                        val = agreement.AgreementTests.Where(x => x.id_profile == examProfile).FirstOrDefault();
                    }

                    if (val != null)
                    {
                        // The range with the smallest max is chosen. For example, with ranges
                        // whose max values are 10 and 50, the percentage of the max-10 range is
                        // returned. First() needs the test to have at least one range, or it
                        // throws InvalidOperationException.
                        var ranges = val.AgreementTestRanges.OrderBy(x => x.max);

                        agreement_available.id_agreement = agreement.id_agreement;
                        agreement_available.contract_number = agreement.contract_number;
                        agreement_available.id_agreement_test_range = ranges.First().id_agreement_test_ranges;
                        agreement_available.percentage = ranges.First().percentage;
                        agreement_available.is_global = false;
                        agreement_available.auto_reedem = true;

                        available = true;
                    }
                }

                if (!available)
                {
                    // This lookup requires authorize_user > 0 instead of status == true, and
                    // accepts only rows whose is_global is true. Only the first row returned is
                    // examined.
                    var global_agr = await _context.Agreements.Where(x => x.id_company == id_company).Where(x => x.is_global == true).Where(x => x.authorize_user > 0).Where(x => x.validity > DateTime.Now).Include(x => x.AgreementTests).Include(x => x.AgreementTests).ThenInclude(x => x.AgreementTestRanges).FirstOrDefaultAsync();

                    if (global_agr != null)
                    {
                        if (type == "Exam")
                        {
                            val = global_agr.AgreementTests.Where(x => x.id_exam == examProfile).FirstOrDefault();
                        }
                        else
                        {
                            val = global_agr.AgreementTests.Where(x => x.id_profile == examProfile).FirstOrDefault();
                        }

                        if (val != null)
                        {
                            var ranges = val.AgreementTestRanges.OrderBy(x => x.max);

                            agreement_available.id_agreement = global_agr.id_agreement;
                            agreement_available.contract_number = global_agr.contract_number;
                            agreement_available.id_agreement_test_range = ranges.First().id_agreement_test_ranges;
                            agreement_available.percentage = ranges.First().percentage;
                            agreement_available.is_global = true;
                            agreement_available.auto_reedem = true;
                        }
                    }
                }
            }
            else
            {
                // Reached only when the company has no active, unexpired non-global agreement. Any
                // row returned here therefore has is_global true. Unlike the fallback in the other
                // branch, this one filters on status instead of authorize_user.
                var global_agr = await _context.Agreements.Where(x => x.id_company == id_company).Where(x => x.is_global != null).Where(x => x.status == true).Where(x => x.validity > DateTime.Now).Include(x => x.AgreementTests).Include(x => x.AgreementTests).ThenInclude(x => x.AgreementTestRanges).FirstOrDefaultAsync();

                if (global_agr != null)
                {
                    AgreementTest val = new AgreementTest();

                    if (type == "Exam")
                    {
                        val = global_agr.AgreementTests.Where(x => x.id_exam == examProfile).FirstOrDefault();
                    }
                    else
                    {
                        val = global_agr.AgreementTests.Where(x => x.id_profile == examProfile).FirstOrDefault();
                    }

                    // The same smallest-max range rule applies here. The result is flagged global,
                    // and auto_reedem is set to true as in every other match.
                    if (val != null)
                    {
                        var ranges = val.AgreementTestRanges.OrderBy(x => x.max);

                        agreement_available.id_agreement = global_agr.id_agreement;
                        agreement_available.contract_number = global_agr.contract_number;
                        agreement_available.id_agreement_test_range = ranges.First().id_agreement_test_ranges;
                        agreement_available.percentage = ranges.First().percentage;
                        agreement_available.is_global = true;
                        agreement_available.auto_reedem = true;
                    }
                }
            }

            return agreement_available;
        }
    }
}
