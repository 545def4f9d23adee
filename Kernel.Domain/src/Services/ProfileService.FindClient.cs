/*
 * Assembles the data a caller needs to add one profile (a group of exams) to an order for a given
 * commercial line, branch, company or doctor, and patient. It first runs ProfileValidation and
 * loads the profile, then resolves its price: a single list price, or for curve profiles a set of
 * per-sampling prices taken from the rate in force. Next it gathers the profile's exams with their
 * indications and source specimens. Last, it attaches either agreement percentages (when a company
 * or doctor is given) or automatic common discounts matched against the patient's weekday, gender
 * and age. Everything is carried in locals and returned in one FindProfileViewModel.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.Profiles;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ProfileService : IProfileService
    {
        public async Task<FindProfileViewModel> FindClient(int id_profile, int id_commercial_line, int id_branch, int id_company, int id_doctor, int id_patient, bool validation_strict, bool available_common_discount = true)
        {
            // Tax settings come straight from configuration. A missing key gives false and 0,
            // because Convert returns those for a null string, while a value that cannot be parsed
            // throws a FormatException.
            bool config_iva = Convert.ToBoolean(_config["ConfigPrices:iva"]);
            double value_iva = Convert.ToDouble(_config["ConfigPrices:value"]);
            // These start as "nothing found". For curve profiles, price is never assigned and
            // stays 0, because the real amounts travel in listCurves.
            int id_profile_price = 0;
            decimal price = 0;
            bool is_curve = false;
            // With validation_strict false, a non-null validation result does not stop the lookup
            // and is passed back to the caller in the result's validation field.
            var validation = await ProfileValidation(id_profile, id_commercial_line);
            if (validation != null && validation_strict)
                throw new KernelConflictException(validation);
            var profile = await _context.Profiles.Include(x => x.ProfileExams).ThenInclude(x => x.Exam).FirstOrDefaultAsync(p => p.id_profile == id_profile);
            if (profile == null)
                throw new KernelNotFoundException("No se encontro el perfil seleccionado");
            // is_curve keeps a local copy of the flag, which the common-discount matching reads
            // later.
            if (profile.is_curve)
                is_curve = true;
            List<CurveViewModel> listCurves = new List<CurveViewModel>();

            if (profile.is_curve)
            {

                // The newest ProfilePrices row (highest id) for this profile and commercial line
                // is required even for curves. Only its id is kept, and it becomes id_price in the
                // result.
                var basePrice = await _context.ProfilePrices.Where(x => x.id_profile == id_profile && x.id_commercial_line == id_commercial_line).OrderByDescending(x => x.id_profile_price).FirstOrDefaultAsync();
                if (basePrice == null)
                    throw new KernelConflictException("No se encontro el precio base de la curva " + profile.name);
                id_profile_price = basePrice.id_profile_price;

                // Looks for a rate price bound to this branch that is in force right now (from is
                // not later than now, and to is open or not yet past). Rates whose type name is
                // MEMBRESIAS in any letter case are excluded. This branch query does not filter on
                // the commercial line.
                var validProfile = await _context.Price.Include(x => x.Rate)
                    .Where(x => x.Rate.TypeRates.name.ToUpper() != "MEMBRESIAS"
                    && x.Rate.id_branch == (int?)id_branch && x.id_profile == (int?)id_profile
                    && x.from <= DateTime.Now
                    && (x.to == null || x.to.Value >= DateTime.Now)).FirstOrDefaultAsync();

                if (validProfile == null)
                {
                    // Fallback when the branch has no price: a general rate with no branch for
                    // this commercial line, using the same validity window. This query has no
                    // MEMBRESIAS exclusion.
                    var validProfileGeneral = await _context.Price.Include(x => x.Rate)
                        .Where(x => x.Rate.id_commercial_line == (int?)id_commercial_line
                        && x.Rate.id_branch == null && x.id_profile == (int?)id_profile
                        && x.from <= DateTime.Now
                        && (x.to == null || x.to.Value >= DateTime.Now)).FirstOrDefaultAsync();

                    if (validProfileGeneral == null)
                        throw new KernelNotFoundException("No se encontro el precio de la curva " + profile.name);

                    // The existence check runs before the load so that a price with no sampling
                    // times gives a specific not-found message instead of an empty curve list.
                    var exist = await _context.ProfileCurvePrices.Where(p => p.id_price == validProfileGeneral.id_price).AnyAsync();
                    if (!exist)
                        throw new KernelNotFoundException("No se han configurado tiempos para la curva seleccionada " + profile.name);

                    // Each ProfileCurvePrices row becomes one sampling entry, with its price
                    // converted to decimal. exist is always true here.
                    listCurves = await _context.ProfileCurvePrices.Where(x => x.id_price == validProfileGeneral.id_price).Select(x => new CurveViewModel()
                    {
                        id_profile_curve_price = x.id_profile_curve_price,
                        id_price = x.id_price,
                        exist = true,
                        number_sampling = x.number_sampling,
                        price = (decimal)x.price
                    }).ToListAsync();
                }
                else
                {
                    // Same check and load as the fallback branch, applied to the branch-specific
                    // price.
                    var exist = await _context.ProfileCurvePrices.Where(p => p.id_price == validProfile.id_price).AnyAsync();
                    if (!exist)
                        throw new KernelNotFoundException("No se han configurado tiempos para la curva seleccionada " + profile.name);

                    listCurves = await _context.ProfileCurvePrices.Where(x => x.id_price == validProfile.id_price)
                    .Select(x => new CurveViewModel()
                    {
                        id_profile_curve_price = x.id_profile_curve_price,
                        id_price = x.id_price,
                        exist = true,
                        number_sampling = x.number_sampling,
                        price = (decimal)x.price
                    }).ToListAsync();
                }
            }



            if (!profile.is_curve)
            {
                // Non-curve profiles use the newest ProfilePrices row by id, and its price is the
                // amount returned. A missing row is reported as a conflict.
                var price_result = await _context.ProfilePrices.Where(x => x.id_profile == id_profile && x.id_commercial_line == id_commercial_line).OrderByDescending(x => x.id_profile_price).FirstOrDefaultAsync();
                if (price_result == null)
                    throw new KernelConflictException("No se encontro el precio del perfil " + profile.name);
                id_profile_price = price_result.id_profile_price;
                price = price_result.price;
            }

            // A single timestamp is used for discount validity, the weekday and the patient's age,
            // so every check sees the same moment.
            var date_uni = DateTime.Now;
            List<ListExamIndicationsViewModel> listExamIndications = new List<ListExamIndicationsViewModel>();
            List<ProfileExamSpecimenViewModel> exams_specimens = new List<ProfileExamSpecimenViewModel>();
            // The exams are queried again here, this time with their specimens included, because
            // the specimen names are needed below.
            var exams = await _context.ProfileExams.Include(x => x.Exam).ThenInclude(x => x.Specimen).Where(x => x.id_profile == id_profile).ToListAsync();
            foreach (var exam in exams)
            {
                // ListIndications runs its own synchronous query for each exam, so the number of
                // database round trips grows with the number of exams in the profile.
                var listRow = new ListExamIndicationsViewModel()
                {
                    id_exam = exam.id_exam,
                    code = exam.Exam.code,
                    name_exam = exam.Exam.name,
                    ListIndications = _context.ExamsIndications.Include(x => x.ExamIndication).Where(x => x.id_exam == exam.id_exam).Select(x => new ListIndicationsVIewModel()
                    {
                        id_exam_indication = x.id_exam_indication,
                        indication = x.ExamIndication.indication
                    }).ToList()
                };
                listExamIndications.Add(listRow);

                // exams_specimens holds one entry per id_exam, and the first row wins. Every
                // specimen starts checked and not forwarded.
                if (exams_specimens.Where(x => x.id_exam == exam.id_exam).FirstOrDefault() is null)
                {
                    exams_specimens.Add(new ProfileExamSpecimenViewModel()
                    {
                        id_exam = exam.id_exam,
                        name_exam = exam.Exam.code + " " + exam.Exam.name,
                        id_specimen_origin = exam.Exam.id_specimen,
                        name_specimen_origin = exam.Exam.Specimen.name,
                        check_forwarded = false,
                        check_specimen = true
                    });
                }
            }

            // Unlike exams_specimens, listExams keeps every profile-exam row, labelled as
            // "(code)name".
            var listExams = exams.Select(x => new ProfileExamViewModel
            {
                id_profile_exam = x.id_profile_exam,
                id_exam = x.id_exam,
                name = "(" + x.Exam.code + ")" + x.Exam.name,
                is_referenced = x.Exam.is_referenced
            }).ToList();

            List<ValidateProfileAgreement> agreement = new List<ValidateProfileAgreement>();
            List<ValidateProfileCommonDiscountsModel> CommonDiscounts = new List<ValidateProfileCommonDiscountsModel>();
            bool have_agreement = false;
            bool have_common_discount = false;

            // Agreements and common discounts are mutually exclusive: a nonzero company or doctor
            // means only agreements are looked up. If both ids are set, the company wins.
            if (id_company != 0 || id_doctor != 0)
            {
                // Takes the first active agreement covering this profile whose validity date is
                // today or later. Because the comparison is against today's date, an agreement
                // still applies on its last day.
                var companyAgreement = await _context.AgreementTests
                    .Include(x => x.Agreement)
                    .Where(at => (id_company != 0 ? at.Agreement.id_company == id_company : at.Agreement.id_doctor == id_doctor) && at.Agreement.status == true && at.Agreement.validity >= DateTime.Now.Date && at.id_profile == id_profile)
                    .FirstOrDefaultAsync();

                if (companyAgreement != null)
                {
                    int id_agreement_test = companyAgreement.id_agreement_test;

                    // This checks that the agreement found above has an agreement branch row for
                    // the branch.
                    var agreementBranch = await _context.AgreementBranches.Where(ab => ab.id_branch == id_branch && ab.id_agreement == companyAgreement.id_agreement).FirstOrDefaultAsync();
                    // If the agreement is not linked to the branch, have_agreement stays false and
                    // the result carries no agreement at all, even though a matching agreement
                    // exists.
                    if (agreementBranch != null)
                    {
                        have_agreement = true;

                        // One entry per agreement test range, ordered by range id and then by
                        // curve price. Contract and invoicing flags are copied from the agreement
                        // onto every entry.
                        var listTestrange = await _context.AgreementTestRange.Where(r => r.id_agreement_test == id_agreement_test)
                            .OrderBy(r => r.id_agreement_test_ranges).ThenBy(r => r.id_profile_curve_price)
                            .Select(r => new ValidateProfileAgreement()
                            {
                                id_agreement = companyAgreement.id_agreement,
                                id_agreement_test_range = r.id_agreement_test_ranges,
                                id_profile_curve_price = r.id_profile_curve_price,
                                contract_number = companyAgreement.Agreement.contract_number,
                                percentage = r.percentage,
                                is_global = (bool)companyAgreement.Agreement.is_global,
                                required_invoice_company = companyAgreement.Agreement.required_invoice_company,
                                is_pay_for_company = companyAgreement.Agreement.is_pay_for_company
                            }).ToListAsync();

                        // The range list replaces the empty list. It may itself be empty while
                        // have_agreement is true, which returns an empty list rather than null.
                        agreement = listTestrange;
                    }
                }

            }
            else
            {
                // When the caller turns common discounts off, or when no patient is given, no
                // discount is computed and CommonDiscounts comes back null.
                if (available_common_discount)
                {
                    // Database filtering is limited to authorized, auto-redeem discounts whose
                    // validity window includes date_uni, with both ends inclusive. Matching on
                    // commercial line, branch, profile and patient conditions happens in memory
                    // below.
                    var common_discount = await _context.CommonDiscount
                        .Where(x => x.id_user_authorized != null)
                        .Where(x => x.auto_redeem == true)
                        .Where(x => date_uni >= x.valid_from && date_uni <= x.valid_to)
                        .Include(x => x.CommercialLines)
                        .Include(x => x.Branches)
                        .Include(x => x.Sections)
                        .Include(x => x.DiscountCondition)
                        .Include(x => x.DiscountTest)
                        .ToListAsync();

                    if (id_patient > 0)
                    {
                        var patient = await _context.Patients.Where(x => x.id_patient == id_patient).FirstOrDefaultAsync();
                        int age = 0;
                        // Age is the difference between calendar years only. A patient born late
                        // in a year counts as a year older from January 1, before the birthday has
                        // come.
                        age = date_uni.Year - patient.birthday.Year;

                        foreach (var discount in common_discount)
                        {
                            bool day_v = false;
                            bool gender = false;
                            bool age_v = false;

                            // days_of_week is a comma-separated list of numbers compared with .NET
                            // DayOfWeek, where Sunday is 0. For example, "1,3,5" matches Monday,
                            // Wednesday and Friday. An entry that is not numeric, such as an empty
                            // one, makes Convert.ToInt32 throw.
                            string[] days_of_weeks = discount.days_of_week.Split(',');
                            foreach (var day in days_of_weeks)
                            {
                                if ((int)date_uni.DayOfWeek == Convert.ToInt32(day))
                                {
                                    day_v = true;
                                }
                            }
                            // A null gender on the condition means any gender qualifies.
                            if (discount.DiscountCondition.id_gender != null)
                            {
                                if (discount.DiscountCondition.id_gender == patient.id_gender)
                                {
                                    gender = true;
                                }
                            }
                            else
                            {
                                gender = true;
                            }
                            // The age bounds are stored in days and divided by 365 to compare with
                            // age in years. Both bounds 0 means any age. Both positive gives an
                            // inclusive range, for example 6570 to 23725 means 18 to 65.
                            if (discount.DiscountCondition.day_from == 0 &&
                                discount.DiscountCondition.day_to == 0)
                            {
                                age_v = true;
                            }
                            else if (discount.DiscountCondition.day_from > 0
                                     && discount.DiscountCondition.day_to > 0)
                            {
                                if (age >= discount.DiscountCondition.day_from / 365 && age <= discount.DiscountCondition.day_to / 365)
                                {
                                    age_v = true;
                                }
                            }
                            else if (discount.DiscountCondition.day_from == 0 && discount.DiscountCondition.day_to > 0)
                            {
                                // Only an upper bound is set. For example, day_to 4380 admits
                                // patients aged 12 or younger.
                                if (age <= discount.DiscountCondition.day_to / 365)
                                {
                                    age_v = true;
                                }
                            }
                            else if (age >= discount.DiscountCondition.day_from / 365)
                            {
                                // The remaining case, a lower bound with no upper bound, admits
                                // anyone at or above day_from / 365 years.
                                age_v = true;
                            }

                            //contitions
                            if (day_v && gender && age_v)
                            {
                                // After the patient conditions pass, a discount applies only if it
                                // lists this commercial line, this branch and a test for this
                                // profile. A discount with no DiscountTest rows adds nothing. A
                                // line or branch listed twice would add its entries twice.
                                foreach (var cl in discount.CommercialLines)
                                {
                                    if (cl.id_commercial_line == id_commercial_line)
                                    {
                                        foreach (var brachs in discount.Branches)
                                        {
                                            if (brachs.id_branch == id_branch)
                                            {
                                                if (discount.DiscountTest.Count > 0)
                                                {
                                                    foreach (var test in discount.DiscountTest)
                                                    {
                                                        if (test.id_profile != null && test.id_profile == id_profile)
                                                        {

                                                            // For curve profiles, the discount produces one
                                                            // entry per configured sampling time, ordered by
                                                            // curve price id. A test with no curve rows adds
                                                            // nothing and does not set have_common_discount.
                                                            if (is_curve)
                                                            {

                                                                var curves_profile = await _context.CommonDiscountTestCurves.OrderBy(x => x.id_profile_curve_price).Where(x => x.id_common_discount_test == test.id_common_discount_test).ToListAsync();
                                                                foreach (var curves in curves_profile)
                                                                {
                                                                    have_common_discount = true;
                                                                    // A discount-level percentage overrides the per-item
                                                                    // one. With percentage 10, every curve entry gets
                                                                    // 10. With null or 0, each entry takes that curve
                                                                    // row's own percentage.
                                                                    if (discount.percentage == null || discount.percentage == (float)0)
                                                                    {
                                                                        CommonDiscounts.Add(new ValidateProfileCommonDiscountsModel
                                                                        {
                                                                            id_common_discount = discount.id_common_discount,
                                                                            id_profile_curve_price = curves.id_profile_curve_price,
                                                                            auto_redeem = discount.auto_redeem,
                                                                            percentage_discount = curves.percentage,
                                                                            valid_to = discount.valid_to.Date.ToString("yyyy-MM-dd"),
                                                                            valid_from = discount.valid_from.Date.ToString("yyyy-MM-dd")
                                                                        });
                                                                    }
                                                                    else
                                                                    {
                                                                        CommonDiscounts.Add(new ValidateProfileCommonDiscountsModel
                                                                        {
                                                                            id_common_discount = discount.id_common_discount,
                                                                            id_profile_curve_price = curves.id_profile_curve_price,
                                                                            auto_redeem = discount.auto_redeem,
                                                                            percentage_discount = (float)discount.percentage,
                                                                            valid_to = discount.valid_to.Date.ToString("yyyy-MM-dd"),
                                                                            valid_from = discount.valid_from.Date.ToString("yyyy-MM-dd")
                                                                        });
                                                                    }
                                                                }

                                                            }
                                                            else
                                                            {
                                                                // Non-curve profiles get one entry per matching
                                                                // test, with no curve price id. The percentage
                                                                // follows the same override rule, using the test's
                                                                // percentage as the fallback.
                                                                have_common_discount = true;
                                                                if (discount.percentage == null || discount.percentage == (float)0)
                                                                {
                                                                    CommonDiscounts.Add(new ValidateProfileCommonDiscountsModel
                                                                    {
                                                                        id_common_discount = discount.id_common_discount,
                                                                        auto_redeem = discount.auto_redeem,
                                                                        percentage_discount = test.percentage,
                                                                        valid_to = discount.valid_to.Date.ToString("yyyy-MM-dd"),
                                                                        valid_from = discount.valid_from.Date.ToString("yyyy-MM-dd")

                                                                    });
                                                                }
                                                                else
                                                                {
                                                                    CommonDiscounts.Add(new ValidateProfileCommonDiscountsModel
                                                                    {
                                                                        id_common_discount = discount.id_common_discount,
                                                                        auto_redeem = discount.auto_redeem,
                                                                        percentage_discount = (float)discount.percentage,
                                                                        valid_to = discount.valid_to.Date.ToString("yyyy-MM-dd"),
                                                                        valid_from = discount.valid_from.Date.ToString("yyyy-MM-dd")

                                                                    });
                                                                }

                                                            }
                                                        }

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // This restates the default, since have_common_discount starts as false.
                    have_common_discount = false;
                }

            }


            // Empty results are reported as null for both agreement and CommonDiscounts. id_price
            // is the ProfilePrices row id, not the rate Price id that the curve entries refer to.
            var item = new FindProfileViewModel
            {
                id_profile = profile.id_profile,
                id_price = id_profile_price,
                is_critic = profile.is_critic,
                name = profile.name,
                abbreviation = profile.abbreviation,
                code = profile.code,
                price = price,
                exams_specimens = exams_specimens,
                listExamIndications = listExamIndications,
                validation = validation,
                is_curve = profile.is_curve,
                listCurves = listCurves,
                listExams = listExams,
                config_iva = config_iva,
                value_iva = value_iva,
                agreement = have_agreement ? agreement : null,
                CommonDiscounts = have_common_discount ? CommonDiscounts : null
            };

            // No data is written to the database along any of these paths.
            return item;

        }
    }
}
