/*
 * Builds a priced quote for one exam. It loads the exam and takes one price from the lists valid
 * right now: a membership rate, the cheapest external laboratory, a branch rate or a commercial
 * line rate. It then attaches either an agreement found for a company or doctor, or an automatic
 * common discount matched against the patient, day, commercial line and branch. Every date filter
 * uses one timestamp taken at the start, so all lookups in a call see the same instant. A missing
 * exam or price ends the call with a not-found exception instead of a zero price.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using System.Linq.Expressions;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {

        /// <summary>
        /// id_company and id_doctor use 0 for "not given", while the branch, commercial line and
        /// patient ids use null. If either company or doctor is non-zero, common discounts are
        /// never checked, so available_common_discount matters only when both are 0. is_membership
        /// is compared to true, so null acts like false.
        /// </summary>
        public async Task<ExamWhitPrice> GetExamByQuote(int id_exam, int? id_branch = null, int? id_commercial_line = null, int? id_patient = null, bool stric_validation = false, int id_company = 0, int id_doctor = 0, bool? is_membership = false, bool available_common_discount = false)
        {
            // This local time is taken once and reused in every validity window below, so a price
            // and a discount are always judged at the same moment.
            var fechauni = DateTime.Now;
            // Section, SubSection and Specimen are loaded eagerly because their names are copied
            // into the result. SubSection is read with a null check there; the other two are not.
            Exam? exam = await _context.Exams.Include(e => e.Section).Include(e => e.SubSection).Include(e => e.Specimen).FirstOrDefaultAsync(e => e.id_exam == id_exam);
            if (exam == null) { throw new KernelNotFoundException("El examen no se encuentra en el catalogo de estudios, o no se a terminado la configuración o no es de venta individual. "); }
            // Both settings are read on every call and passed through unchanged; the price itself
            // is never taxed here. For a missing setting, Convert returns false and 0.
            bool config_iva = Convert.ToBoolean(_config["ConfigPrices:iva"]);
            double value_iva = Convert.ToDouble(_config["ConfigPrices:value"]);
            // In strict mode, a non-null message from ExamValidation stops the quote with a
            // conflict exception carrying that message. A null result lets the quote go on.
            if (stric_validation)
            {
                var _validation = await ExamValidation(id_exam, null);

                if (_validation != null) { throw new KernelConflictException(_validation); }
            }
            // These defaults fit both price sources. A laboratory price keeps id_rate 0 and an
            // empty rate name, and a rate price keeps no laboratory id and an empty laboratory
            // name. Each pricing branch overwrites the fields it knows.
            int id_rate = 0;
            int id_price = 0;
            decimal price = 0;
            string name_rate = "";
            string name_external_laboratory = "";
            int? id_external_laboratory = null;
            var validynamicrate = false;
            ValidateAgreement? agreement = null;
            ValidateExamCommonDiscount validateExamCommonDiscount = new();
            List<ValidExamExternalLaboratories> validLaboratories = new ();
            var apply_agreement = false;
            var apply_commondiscount = false;
            // Membership pricing is tried first. It is skipped when both company and doctor are
            // given, when the caller is not a member, or when the exam is referenced. For example,
            // id_company 5 with id_doctor 0 still allows a membership price.
            if (!(id_company != 0 && id_doctor != 0) && is_membership == true && exam.is_referenced == false)
            {
                // Looks for a price in the requested branch whose rate type is MEMBRESIAS,
                // compared upper-cased. The start bound is strict here (from < now), while the
                // other lookups use from <= now, so a membership price starting exactly now is not
                // picked. With several matches and no ordering, FirstOrDefault takes whichever row
                // the database returns first.
                var price_in_branch = await _context.Price.Include(x => x.Rate).ThenInclude(x => x.TypeRates).Where(x => x.Rate.TypeRates.name.ToUpper() == "MEMBRESIAS" && x.Rate.id_branch == id_branch && x.id_exam == id_exam && x.from < fechauni && (x.to == null || x.to >= fechauni)).FirstOrDefaultAsync();
                if (price_in_branch != null)
                {
                    // Marks the price as settled so the general lookup below is skipped. When no
                    // membership price is found, the quote falls back to the normal lists instead
                    // of failing.
                    validynamicrate = true;
                    id_rate = price_in_branch.id_rate.Value;
                    name_rate = price_in_branch.Rate.name;
                    id_price = price_in_branch.id_price;
                    price = price_in_branch.price;
                }
            }
            // Referenced exams are priced from external laboratories. Other exams use a
            // non-membership rate of the branch first, then a branch-less rate of the commercial
            // line.
            if (!validynamicrate)
            {
                if (exam.is_referenced)
                {
                    // Collects every laboratory price valid now, cheapest first. The whole list
                    // goes back as listExternalLaboratories, and its first entry becomes the
                    // quoted price. For example, prices 300, 250 and 410 are ordered 250, 300,
                    // 410, and 250 is quoted.
                    validLaboratories = await _context.Price.Include(x => x.ExternalLaboratories).Where(x=> x.id_exam == id_exam && x.id_external_laboratory != null && x.from <= fechauni && (x.to == null || x.to >= fechauni)).OrderBy(x => x.price).Select(x => new ValidExamExternalLaboratories { id_external_laboratory = (int)x.id_external_laboratory, id_price = x.id_price,price = x.price,name_external_laboratory = x.ExternalLaboratories.name }).ToListAsync();
                    if (validLaboratories.Count == 0)
                    {
                        throw new KernelNotFoundException("No se encontro el precio del examen referenciado: " + exam.name);
                    }
                    else
                    {
                        // Laboratory prices carry no rate, so id_rate is 0 and name_rate stays
                        // empty.
                        id_rate = 0;
                        id_price = validLaboratories[0].id_price;
                        id_external_laboratory = validLaboratories[0].id_external_laboratory;
                        name_external_laboratory = validLaboratories[0].name_external_laboratory;
                        price = validLaboratories[0].price;
                    }
                }
                else
                {
                    // Membership rates are left out here. So members with no membership price, and
                    // all non-members, get a regular rate.
                    var price_in_branch = await _context.Price.Include(p => p.Rate).Where(p => p.Rate.TypeRates.name.ToUpper() != "MEMBRESIAS" && p.Rate.id_branch == id_branch && p.id_exam == id_exam && p.from <= fechauni && (p.to == null || p.to >= fechauni)).FirstOrDefaultAsync();
                    if (price_in_branch == null)
                    {
                        // The fallback is a rate tied to the commercial line with no branch,
                        // shared by the whole commercial line. If neither lookup finds a price,
                        // the call throws not-found.
                        var price_in_commecial_line = await _context.Price.Include(p => p.Rate).Where(p => p.Rate.id_commercial_line == id_commercial_line && p.Rate.id_branch == null && p.id_exam == id_exam && p.from <= fechauni && (p.to == null || p.to >= fechauni)).FirstOrDefaultAsync();
                        if (price_in_commecial_line == null)
                        {
                            throw new KernelNotFoundException("No se encontro el precio del examen en la razón social seleccionada");
                        }
                        id_rate = price_in_commecial_line.id_rate.Value;
                        name_rate = price_in_commecial_line.Rate.name;
                        id_price = price_in_commecial_line.id_price;
                        price = price_in_commecial_line.price;
                    }
                    else
                    {
                        id_rate = price_in_branch.id_rate.Value;
                        name_rate = price_in_branch.Rate.name;
                        id_price = price_in_branch.id_price;
                        price = price_in_branch.price;
                    }
                }
            }
            // Agreement and common discount exclude each other. The agreement lookup runs when
            // company or doctor is given, and the common discount only when neither is.
            if (id_company != 0 || id_doctor != 0)
            {
                // A null result leaves apply_agreement false, so the response carries no agreement
                // and no error is raised.
                var eps_agreement = await GetEpsConvenioHealthParams(id_company, id_doctor, id_exam);
                if (eps_agreement != null)
                {
                    agreement = eps_agreement;
                    apply_agreement = true;
                }
            }
            else
            {
                if (available_common_discount)
                {
                    // Candidate discounts are those authorized by a user, set to redeem
                    // automatically, and valid now, with both ends of the range inclusive. Their
                    // related lists are included because the checks below read them.
                    var validate_common_discount = await _context.CommonDiscount.Where(x => x.id_user_authorized != null && x.auto_redeem == true).Where(x => x.valid_from <= fechauni && fechauni <= x.valid_to).Include(x => x.CommercialLines).Include(x => x.Branches).Include(x => x.Sections).Include(x => x.DiscountCondition).Include(x => x.DiscountTest).ToListAsync();
                    // ToListAsync returns a list rather than null, so the real gate is id_patient
                    // > 0. A null id_patient makes that comparison false, and no discount is
                    // considered.
                    if (validate_common_discount != null && id_patient > 0)
                    {
                        var patient = await _context.Patients.Where(x => x.id_patient == id_patient).FirstOrDefaultAsync();
                        // Age is only the difference of calendar years, so it can run one year
                        // high before the birthday. For example, a patient born in December and
                        // quoted the next January is a few weeks old but gets age 1.
                        int age = 0;age = (fechauni.Year) - (patient.birthday.Year);
                        // Every discount that passes all checks overwrites the same
                        // validateExamCommonDiscount object. When several apply, the last match in
                        // list order is returned, and apply_commondiscount is never reset once
                        // set.
                        foreach (CommonDiscount item in validate_common_discount)
                        {
                            var validDay = false;
                            var valid_comercial_line = false;
                            var valid_gender = false;
                            var valid_age = false;
                            // days_of_week holds comma-separated numbers compared with DayOfWeek,
                            // where Sunday is 0 and Saturday is 6. For example, "1,2,3" matches
                            // Monday to Wednesday.
                            string[] split_days = item.days_of_week.Split(',');
                            foreach (var day in split_days)
                                if ((int)fechauni.DayOfWeek == Convert.ToInt32(day)) { validDay = true; }
                            // A null gender condition accepts every patient; otherwise the
                            // patient's id_gender must equal it.
                            if (item.DiscountCondition.id_gender != null) { if (item.DiscountCondition.id_gender == patient.id_gender) { valid_gender = true; } }
                            else { valid_gender = true; }
                            // Age limits are stored in days and turned into whole years by integer
                            // division by 365. A 0 on one side means no limit on that side. For
                            // example, day_from 6570 and day_to 23725 give 18 to 65 years, so a
                            // 40-year-old passes.
                            if (item.DiscountCondition.day_from == 0 && item.DiscountCondition.day_to == 0) { valid_age = true; }
                            else if (item.DiscountCondition.day_from > 0 && item.DiscountCondition.day_to > 0)
                            {
                                // Integer division truncates. For example, day_to 400 becomes 1
                                // year and day_from 200 becomes 0.
                                if (age >= item.DiscountCondition.day_from / 365 && age <= item.DiscountCondition.day_to / 365) { valid_age = true; }
                            }
                            else if (item.DiscountCondition.day_from == 0 && item.DiscountCondition.day_to > 0)
                            {
                                // This case has an upper bound only. For example, day_to 1825
                                // accepts ages 0 to 5.
                                if (age <= item.DiscountCondition.day_to / 365) { valid_age = true; }
                            }
                            else { if (age >= item.DiscountCondition.day_from / 365) { valid_age = true; } }
                            // Day, gender and age must all pass first. The discount must then list
                            // both the requested commercial line and the requested branch to
                            // apply.
                            if (validDay && valid_gender && valid_age)
                            {
                                foreach (CommonDiscountCommercialLine line in item.CommercialLines)
                                {
                                    if (line.id_commercial_line == id_commercial_line)
                                    {
                                        foreach (CommonDiscountBranch branch in item.Branches)
                                        {
                                            if (branch.id_branch == id_branch)
                                            {
                                                 // When the discount has sections, tests or exclusions,
                                                 // it goes through exclusions, tests and sections;
                                                 // otherwise it applies to every test with the
                                                 // discount's general percentage.
                                                 if(item.Sections != null && (item.Sections.Count > 0 || item.DiscountTest.Count > 0 || await _context.CommonDiscountExamExclude.AnyAsync(x => x.id_common_discount == item.id_common_discount)))
                                                {
                                                    // Exclusions are read separately from the database.
                                                    // If any exist, the logic uses the exclusion-aware
                                                    // path after the block below.
                                                    var exam_exclude = await _context.CommonDiscountExamExclude.Where(x => x.id_common_discount == item.id_common_discount).ToListAsync();
                                                    // With no exclusions, a discount that names specific
                                                    // exams is decided by those exams alone, and its
                                                    // sections are ignored. A discount with no named
                                                    // exams is decided by its sections.
                                                    if (exam_exclude.Count == 0)
                                                    {
                                                        if (item.DiscountTest.Where(x => x.id_exam != null).ToList().Count > 0)
                                                        {
                                                            // Per-exam rule: when the discount's general
                                                            // percentage is null or 0, the test's own percentage
                                                            // is used; otherwise the general percentage wins.
                                                            // For example, general 0 with test 15 gives 15, and
                                                            // general 10 with test 15 gives 10.
                                                            foreach (var exams in item.DiscountTest)
                                                            {
                                                                if (exams.id_exam != null && exams.id_exam == id_exam)
                                                                {
                                                                    if (item.percentage == null || item.percentage == 0)
                                                                    {
                                                                        apply_commondiscount = true;
                                                                        validateExamCommonDiscount.percentage_discount = exams.percentage;
                                                                        validateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                                        validateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                                        validateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                                        validateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                                        // This continue moves to the next listed test and
                                                                        // skips the general-percentage block just below, so
                                                                        // that block works as the else case.
                                                                        continue;
                                                                    }
                                                                    { 
                                                                        apply_commondiscount = true;
                                                                        validateExamCommonDiscount.percentage_discount = item.percentage.GetValueOrDefault();
                                                                        validateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                                        validateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                                        validateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                                        validateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                                    }
                                                                }

                                                            }
                                                            // Moves on to the next branch of the same discount.
                                                            // So a discount with named exams never reaches the
                                                            // section check, even when this exam is not among
                                                            // them.
                                                            continue;
                                                        }
                                                        // Section rule: the exam's section must be listed,
                                                        // and the general percentage is used, with a null
                                                        // percentage becoming 0.
                                                        foreach (var sections in item.Sections)
                                                        {
                                                            if (exam.id_section == sections.id_section)
                                                            {
                                                                apply_commondiscount = true;
                                                                validateExamCommonDiscount.percentage_discount = item.percentage.GetValueOrDefault();
                                                                validateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                                validateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                                validateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                                validateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                            }
                                                        }
                                                        // Skips the exclusion-aware path below, which is
                                                        // used only when exclusions exist.
                                                        continue;
                                                    }
                                                    // valid_section becomes true when the exam is on the
                                                    // exclusion list. An excluded exam gets nothing from
                                                    // this discount, and the loop moves on.
                                                    var valid_section = false;
                                                    foreach (var excludeExam in exam_exclude)
                                                    {
                                                        if (excludeExam.id_exam == exam.id_exam) { valid_section = true; }
                                                    }
                                                    if (valid_section) { continue; }
                                                    // This count includes tests without an id_exam,
                                                    // unlike the filtered count in the no-exclusion
                                                    // path. Any test at all sends the decision to the
                                                    // per-exam rule, and sections are not consulted.
                                                    if(item.DiscountTest.Count > 0)
                                                    {
                                                        foreach (var exams in item.DiscountTest)
                                                        {
                                                            if (exams.id_exam != null && exams.id_exam == id_exam)
                                                            {
                                                                if (item.percentage == null || item.percentage == 0)
                                                                {
                                                                    apply_commondiscount = true;
                                                                    validateExamCommonDiscount.percentage_discount = exams.percentage;
                                                                    validateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                                    validateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                                    validateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                                    validateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                                    continue;
                                                                }
                                                                {
                                                                    apply_commondiscount = true;
                                                                    validateExamCommonDiscount.percentage_discount = item.percentage.GetValueOrDefault();
                                                                    validateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                                    validateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                                    validateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                                    validateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                                }
                                                            }

                                                        }
                                                        // As in the no-exclusion path, the section check is
                                                        // reached only when the discount lists no tests.
                                                        continue;
                                                    }
                                                    foreach (var sections in item.Sections)
                                                    {
                                                        if (exam.id_section == sections.id_section)
                                                        {
                                                            apply_commondiscount = true;
                                                            validateExamCommonDiscount.percentage_discount = item.percentage.GetValueOrDefault();
                                                            validateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                            validateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                            validateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                            validateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                        }
                                                    }
                                                    continue;
                                                }
                                                // A discount with no sections, tests or exclusions,
                                                // or with a null Sections list, applies its general
                                                // percentage to every exam.
                                                apply_commondiscount = true;
                                                validateExamCommonDiscount.percentage_discount = item.percentage.GetValueOrDefault();
                                                validateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                validateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                validateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                validateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                            }
                                        }
                                    }
                                }
                            }
                        }


                    }
                }
            }
            // Indications come back as id and text pairs. An exam with no indications gets an
            // empty list, not null.
            var exams_indications = await _context.ExamsIndications.Include(x => x.ExamIndication).Where(x => x.id_exam == id_exam).Select(x => new ListExamIndications{ id_exam_indication = x.id_exam_indication,indication = x.ExamIndication.indication}).ToListAsync();
            // The agreement and common discount are attached only when their flags were set. The
            // laboratory list is null rather than empty when no laboratory prices were used, as
            // for non-referenced or membership-priced exams.
            return new ExamWhitPrice
            {

                id_exam = exam.id_exam,
                id_section = exam.id_section,
                id_subsection = exam.id_subsection,
                id_specimen = exam.id_specimen,
                id_rate = id_rate,
                id_price = id_price,
                id_external_laboratory = id_external_laboratory,
                code = exam.code,
                alias = exam.alias,
                name = exam.name,
                abbreviation = exam.abbreviation,
                individual_sale = exam.individual_sale,
                is_referenced = exam.is_referenced,
                name_section = exam.Section.name,
                name_subsection = exam.SubSection?.name,
                name_specimen = exam.Specimen.name,
                name_rate = name_rate,
                name_external_laboratory = name_external_laboratory,
                price = price,
                config_iva = config_iva,
                value_iva = value_iva,
                agreement = apply_agreement == true ? agreement : null,
                ValidateExamCommonDiscount = apply_commondiscount == true ? validateExamCommonDiscount : null,
                 listIndications = exams_indications,
                listExternalLaboratories = validLaboratories.Count == 0 ? null : validLaboratories
            };
        }
    }
}
