/*
 * Resolves the listed price of an exam for a branch and commercial line, and bundles it with the
 * exam's details, any agreement or automatic common discount, its indications and the VAT
 * settings. GetExamWithPrice can first validate the exam, then chooses a price. It uses a
 * membership rate when one is requested and exists, otherwise a branch rate, otherwise a rate
 * shared by the commercial line, and fails when none is valid now. It then loads the exam and does
 * one of two things: it looks up an agreement when a company or doctor is given, or it screens the
 * active auto-redeem common discounts against the patient, weekday, line, branch, exam and
 * section. The price itself is returned unchanged, with any agreement or discount attached beside
 * it.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.Exceptions;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Kernel.Data;
using System.Security.Cryptography;
using Kernel.Domain.DTO;
using Microsoft.AspNetCore.Http;
using ClosedXML.Excel;
using Kernel.Entities;
using HtmlAgilityPack;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.Interfaces;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
      

        /// <summary>
        /// A value of 0 in id_patient, id_company or id_doctor means "not given". A null
        /// is_membership behaves like false. Setting stric_validation to false skips
        /// ExamValidation, and setting available_common_discount to false skips discount screening.
        /// It throws KernelConflictException when validation fails and KernelNotFoundException when
        /// no price or no exam is found.
        /// </summary>
        public async Task<ExamWhitPrice> GetExamWithPrice(int id_branch, int id_exam, int id_commercial_line, int id_patient = 0, bool stric_validation = true, bool? is_membership = false, int id_company = 0, int id_doctor = 0, bool available_common_discount = true)
        {
            // Each path through the price lookup below either fills these four values from one
            // Price row or throws, so the result never carries these initial defaults.
            int id_rate = 0;
            int id_price = 0;
            string name_rate = "";
            decimal price = 0;
            // This stays null unless a company or doctor is given and the agreement lookup returns
            // something.
            ValidateAgreement agreement = null;

            // There is one shared instance, and every discount that matches writes its fields into
            // it. When several discounts match, the one processed last decides what is returned.
            // includeCommonDiscount decides whether the object is returned at all.
            var ValidateExamCommonDiscount = new ValidateExamCommonDiscount();

            bool includeAgreement = false;
            bool includeCommonDiscount = false;
           

            // The current local time is taken once, so every price window, discount window,
            // weekday test and age calculation below is judged at the same instant.
            var fechauni = DateTime.Now; ;
            // These come from the ConfigPrices:iva and ConfigPrices:value configuration keys and
            // are passed into the result unchanged. A missing key reads as null, which Convert
            // turns into false and 0.
            bool config_iva = Convert.ToBoolean(_config["ConfigPrices:iva"]);
            double value_iva = Convert.ToDouble(_config["ConfigPrices:value"]);

            // ExamValidation returns a message when the exam fails its checks. A non-null message
            // aborts with a conflict before any price is read.
            if (stric_validation)
            {
                var validation = await ExamValidation(id_exam);
                if (validation != null)
                    throw new KernelConflictException(validation);
            }

            bool includeMemberShip = false;

            // Only an explicit true enters this branch. The price must belong to a rate of type
            // "MEMBRESIAS" in this branch, its window must have started strictly before now, and
            // it must have no end or end at or after now.
            if (is_membership == true)
            {
                var membershipprice = await _context.Price.Include(x => x.Rate).ThenInclude(x=>x.TypeRates)
                .FirstOrDefaultAsync(x => x.Rate.TypeRates.name.ToUpper()=="MEMBRESIAS" && x.Rate.id_branch == id_branch && x.id_exam == id_exam && x.from < fechauni && (x.to == null || x.to >= fechauni));
                // When no membership price is found, includeMemberShip stays false and the
                // ordinary lookup below runs as if no membership had been asked for.
                if (membershipprice != null)
                {
                    includeMemberShip = true;
                    id_rate = membershipprice.id_rate.Value;
                    name_rate = membershipprice.Rate.name;
                    id_price = membershipprice.id_price;
                    price = membershipprice.price;
                }
            }

            // The fallback order is a price on a non-membership rate of this branch first, then a
            // price on a rate of the commercial line that is not tied to any branch.
            if (!includeMemberShip)
            {
                // This excludes membership rates by rate type, as the membership lookup does.
                // FirstOrDefault has no ordering, so if several valid prices
                // exist, which one is picked is up to the database.
                var priceCommon = await _context.Price.Include(p => p.Rate)
                                        .FirstOrDefaultAsync(p => p.Rate.TypeRates.name.ToUpper() != "MEMBRESIAS" &&
                                                            p.Rate.id_branch == id_branch && p.id_exam == id_exam && p.from <= fechauni &&
                                                                (p.to == null || p.to >= fechauni));

                if (priceCommon != null)
                {
                    id_rate = priceCommon.id_rate.Value;
                    name_rate = priceCommon.Rate.name;
                    id_price = priceCommon.id_price;
                    price = priceCommon.price;
                }
                else
                {
                    // A rate with a null id_branch acts as shared by every branch of the
                    // commercial line. This query does not filter on rate type. When both lookups
                    // fail the method throws, so a result is never returned without a price.
                    var priceCommercialLine = await _context.Price.Include(p => p.Rate)
                                            .FirstOrDefaultAsync(p => p.Rate.id_commercial_line == id_commercial_line && p.Rate.id_branch == null &&
                                                                p.id_exam == id_exam && p.from <= fechauni &&
                                                                    (p.to == null || p.to >= fechauni));

                    if (priceCommercialLine == null)
                        throw new KernelNotFoundException("No se encontro el precio del examen en la razón social seleccionada");
                    id_rate = priceCommercialLine.id_rate.Value;
                    name_rate = priceCommercialLine.Rate.name;
                    id_price = priceCommercialLine.id_price;
                    price = priceCommercialLine.price;
                }
            }
            

            // The exam is loaded after the price, so a missing price throws before a missing exam
            // would be noticed. Section, SubSection and Specimen are included because their names
            // are copied into the result.
            var exam = await _context.Exams.Include(e => e.Section).Include(e => e.SubSection).Include(e => e.Specimen)
                .FirstOrDefaultAsync(e => e.id_exam == id_exam);

            if (exam == null)
            {
                throw new KernelNotFoundException("El examen seleccionado, no se encuentra configurado");
            }else
            {
                // Giving a company or doctor switches exclusively to the agreement path. Common
                // discounts are then never evaluated, even when the agreement lookup returns null.
                if (id_company != 0 || id_doctor != 0)
                {
                    // The lookup is keyed on company, doctor and exam. A null answer means no
                    // agreement applies and leaves includeAgreement false.
                    var ValidateAgreement = await GetEpsConvenioHealthParams(id_company, id_doctor, id_exam);
                    if (ValidateAgreement != null)
                    {
                        agreement = ValidateAgreement;
                        includeAgreement = true;
                    }
                }
                
                else
                {
                    // Candidate discounts must be authorized (id_user_authorized set), must be
                    // auto_redeem, and must have now fall inclusively between valid_from and
                    // valid_to. They are fetched for every line and branch and filtered in memory
                    // below. Their lines, branches, sections, condition and tests are included so
                    // the loop needs no further loads beyond the exclusion checks.
                    if(available_common_discount)
                    {
                        //Descuento Común
                        var CommonDiscount = await _context.CommonDiscount.Where(x => x.id_user_authorized != null &&
                                           x.auto_redeem == true)
                                    .Where(x =>
                                           fechauni >= x.valid_from && fechauni <= x.valid_to
                                           ).Include(x => x.CommercialLines).Include(x => x.Branches).Include(x => x.Sections)
                                           .Include(x => x.DiscountCondition).Include(x => x.DiscountTest).ToListAsync();


                        // Discounts are only matched against a patient. With id_patient 0 the list
                        // is loaded but no discount can be applied, so the result has no common
                        // discount.
                        if (id_patient > 0)
                        {
                            var patient = await _context.Patients.FirstOrDefaultAsync(x => x.id_patient == id_patient);

                            int age = 0;
                            // Age is the current year minus the birth year, with month and day
                            // ignored. It is compared below in whole years against the condition
                            // bounds.
                            age = fechauni.Year - patient.birthday.Year;

                            //Si tiene cargado la lista de descuentos comunes
                            if (available_common_discount)
                            {
                                // Each discount must pass three gates (weekday, gender and age)
                                // before its commercial lines and branches are checked. Failing
                                // any gate skips the discount.
                                foreach (var item in CommonDiscount)
                                {
                                    var validate_day = false;
                                    var validate_gender = false;
                                    var validate_age = false;
                                    // days_of_week holds comma-separated integers compared with
                                    // DayOfWeek, where Sunday is 0 and Saturday is 6. For example,
                                    // "1,2,3,4,5" passes Monday to Friday only. Convert.ToInt32
                                    // throws on an entry that is not a number.
                                    var days_of_week = item.days_of_week.Split(',');

                                    foreach (var day in days_of_week)
                                    {
                                        if ((int)fechauni.DayOfWeek == Convert.ToInt32(day))
                                        {
                                            validate_day = true;
                                        }
                                    }

                                    // A null id_gender opens the discount to any gender. Otherwise
                                    // the patient's id_gender must equal it exactly.
                                    if (item.DiscountCondition.id_gender != null)
                                    {
                                        if (item.DiscountCondition.id_gender == patient.id_gender)
                                        {
                                            validate_gender = true;
                                        }
                                    }
                                    else
                                    {
                                        validate_gender = true;
                                    }

                                    // day_from and day_to are day counts, turned into whole years
                                    // by integer division by 365. When both are 0 there is no age
                                    // limit.
                                    if (item.DiscountCondition.day_from == 0 && item.DiscountCondition.day_to == 0) 
                                    {
                                        validate_age = true;
                                    }
                                    else if (item.DiscountCondition.day_from > 0 && item.DiscountCondition.day_to > 0)
                                    {
                                        // Both bounds are inclusive. Example: day_from 6570 and
                                        // day_to 21900 give 18 and 60, so ages 18 through 60 pass.
                                        // A bound under 365 days becomes 0 years, so day_to 300
                                        // admits only age 0.
                                        if (age >= item.DiscountCondition.day_from / 365 && age <= item.DiscountCondition.day_to / 365)
                                        {
                                            validate_age = true;
                                        }
                                    }
                                    else if (item.DiscountCondition.day_from == 0 && item.DiscountCondition.day_to > 0)
                                    {
                                        // Only an upper bound applies here. For example, day_to
                                        // 4380 gives 12, so patients aged 12 or younger pass.
                                        if (age <= item.DiscountCondition.day_to / 365)
                                        {
                                            validate_age = true;
                                        }
                                    }
                                    else if (age >= item.DiscountCondition.day_from / 365)
                                    {
                                        // This remaining case covers a positive day_from with
                                        // day_to 0, which acts as a lower bound only. For example,
                                        // day_from 23725 gives 65, so patients aged 65 and over
                                        // pass.
                                        validate_age = true;
                                    }



                                    // Once all three gates pass, the discount must also list this
                                    // commercial line and this branch. Only then is it tested
                                    // against the exam through its exclusions, tests and sections.
                                    if (validate_day && validate_gender && validate_age)
                                    {
                                        foreach (var c in item.CommercialLines)
                                        {
                                            if (c.id_commercial_line == id_commercial_line)
                                            {
                                                foreach (var b in item.Branches)
                                                {
                                                    if (b.id_branch == id_branch)
                                                    {
                                                        // With no sections, tests or exclusions, the discount applies
                                                        // to any exam on a matching line and branch, with no exam
                                                        // or section filtering.
                                                        if (item.Sections != null && (item.Sections.Count > 0 || item.DiscountTest.Count > 0 || await _context.CommonDiscountExamExclude.AnyAsync(x => x.id_common_discount == item.id_common_discount)))
                                                        {

                                                            // Exclusion rows name exams that must never receive
                                                            // this discount. An empty list takes the
                                                            // inclusion-only path, and a non-empty list first
                                                            // checks the exam against it.
                                                            var listExamExclude = await _context.CommonDiscountExamExclude.Where(x => x.id_common_discount == item.id_common_discount).ToListAsync();


                                                            // With no exclusions, the discount is exam-level if
                                                            // any test row names an exam, and only those exams
                                                            // match. Otherwise it is section-level, matching
                                                            // exams in its listed sections.
                                                            if (listExamExclude.Count == 0)
                                                            {
                                                                //si tiene cargado la lista de examenes en descuentos comunes 
                                                                if (item.DiscountTest.Where(x => x.id_exam != null).ToList().Count > 0)
                                                                {
                                                                    foreach (var ex in item.DiscountTest)
                                                                    {
                                                                        if (ex.id_exam != null)
                                                                        {
                                                                            if (ex.id_exam == exam.id_exam)
                                                                            {
                                                                                // The discount-wide percentage wins when it is set
                                                                                // and non-zero; otherwise the test row's own
                                                                                // percentage is used. Example: item.percentage 10
                                                                                // with a test row at 25 gives 10, while
                                                                                // item.percentage 0 with a test row at 25 gives 25.
                                                                                if (item.percentage == null || item.percentage == 0)
                                                                                {
                                                                                    includeCommonDiscount = true;
                                                                                    ValidateExamCommonDiscount.percentage_discount = ex.percentage;
                                                                                    ValidateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                                                    ValidateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                                                    // Validity dates are sent as date-only strings in
                                                                                    // yyyy-MM-dd form, with the time of day dropped.
                                                                                    ValidateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");

                                                                                    ValidateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                                                }
                                                                                else
                                                                                {
                                                                                    includeCommonDiscount = true;
                                                                                    ValidateExamCommonDiscount.percentage_discount = item.percentage ?? 0;
                                                                                    ValidateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                                                    ValidateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                                                    ValidateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                                                    ValidateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                                                }

                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // At section level the exam matches when its
                                                                    // id_section is listed. percentage_discount takes
                                                                    // the discount-wide percentage, or 0 when that is
                                                                    // null.
                                                                    foreach (var ep in item.Sections)
                                                                    {
                                                                        if (exam.id_section == ep.id_section)
                                                                        {
                                                                            includeCommonDiscount = true;

                                                                            ValidateExamCommonDiscount.percentage_discount = item.percentage ?? 0;
                                                                            ValidateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                                            ValidateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                                            ValidateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                                            ValidateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                //Se valida que el examen no se encuentre excluido del descuento
                                                                var exclude = false;
                                                                // Any exclusion row naming this exam blocks the
                                                                // discount for it entirely, whatever the test or
                                                                // section lists say.
                                                                foreach (var lex in listExamExclude)
                                                                {
                                                                    if (lex.id_exam == exam.id_exam)
                                                                    {
                                                                        exclude = true;
                                                                    }
                                                                }

                                                                if (!exclude)
                                                                {
                                                                    // On this path any test row, even one with a null
                                                                    // id_exam, selects the exam-level branch. A discount
                                                                    // whose test rows all lack an exam therefore matches
                                                                    // nothing here instead of falling back to sections.
                                                                    if (item.DiscountTest.Count > 0)
                                                                    {
                                                                        //si tiene cargado la lista de examenes en descuentos comunes 
                                                                        foreach (var ep in item.DiscountTest)
                                                                        {
                                                                            if (ep.id_exam != null)
                                                                            {
                                                                                if (ep.id_exam == exam.id_exam)
                                                                                {
                                                                                    // The percentage precedence is the same as on the
                                                                                    // exclusion-free path: the discount-wide value when
                                                                                    // set and non-zero, otherwise the test row's own
                                                                                    // value.
                                                                                    if (item.percentage == null || item.percentage == 0)
                                                                                    {
                                                                                        includeCommonDiscount = true;
                                                                                        ValidateExamCommonDiscount.percentage_discount = ep.percentage;
                                                                                        ValidateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                                                        ValidateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                                                        ValidateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                                                        ValidateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        includeCommonDiscount = true;
                                                                                        ValidateExamCommonDiscount.percentage_discount = item.percentage ?? 0;
                                                                                        ValidateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                                                        ValidateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                                                        ValidateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                                                        ValidateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                                                    }
                                                                                }
                                                                            }
                                                                        }

                                                                    }
                                                                    else
                                                                    {
                                                                        // The section-level fallback applies to a
                                                                        // non-excluded exam when the discount has no test
                                                                        // rows at all.
                                                                        foreach (var ep in item.Sections)
                                                                        {
                                                                            if (exam.id_section == ep.id_section)
                                                                            {
                                                                                includeCommonDiscount = true;

                                                                                ValidateExamCommonDiscount.percentage_discount = item.percentage ?? 0;
                                                                                ValidateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                                                ValidateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                                                ValidateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                                                ValidateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                            }

                                                        }
                                                        else
                                                        {
                                                            // This branch is also reached when Sections is null.
                                                            // It applies the discount-wide percentage, or 0 when
                                                            // that is null, to any exam on this line and branch.
                                                            includeCommonDiscount = true;
                                                            ValidateExamCommonDiscount.percentage_discount = item.percentage ?? 0;
                                                            ValidateExamCommonDiscount.auto_redeem = item.auto_redeem;
                                                            ValidateExamCommonDiscount.id_common_discount = item.id_common_discount;
                                                            ValidateExamCommonDiscount.valid_to = item.valid_to.Date.ToString("yyyy-MM-dd");
                                                            ValidateExamCommonDiscount.valid_from = item.valid_from.Date.ToString("yyyy-MM-dd");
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

          

            // The exam's indications are projected to their id and text, giving an empty list when
            // none are configured.
            var listIndications = await _context.ExamsIndications.Include(x => x.ExamIndication).Where(x => x.id_exam == id_exam).Select(x =>
            new ListExamIndications()
            {
                id_exam_indication = x.id_exam_indication,
                indication = x.ExamIndication.indication,
            }).ToListAsync();




            // price is the listed price, unchanged by any discount. agreement and
            // ValidateExamCommonDiscount are separate fields for the caller to apply, each null
            // when it was not included. Section and Specimen names are read directly, while
            // SubSection is guarded because an exam may have none.
            return new ExamWhitPrice
            {
                id_exam = exam.id_exam,
                id_section = exam.id_section,
                id_subsection = exam.id_subsection,
                id_specimen = exam.id_specimen,
                id_rate = id_rate,
                id_price = id_price,
                code = exam.code,
                alias = exam.alias,
                name = exam.name,
                abbreviation = exam.abbreviation,
                individual_sale = exam.individual_sale,
                is_referenced = exam.is_referenced,
                name_section = exam.Section.name,
                name_subsection = exam.SubSection == null ? null : exam.SubSection.name,
                name_specimen = exam.Specimen.name,
                name_rate = name_rate,
                price = price,
                agreement = (includeAgreement) ? agreement : null,
                ValidateExamCommonDiscount = (includeCommonDiscount) ? ValidateExamCommonDiscount : null,
                listIndications = listIndications,
                config_iva = config_iva,
                value_iva = value_iva
            };
        }



    }
}
