/*
 * Builds the editable view of one work order: it loads the order with its exams, profiles,
 * patient, company and branch, then runs separate queries for its devolutions, payments and linked
 * doctors. Each non-cancelled standalone exam and each non-cancelled profile becomes one entry in
 * the study list. Each entry carries the validation object for any stored discount, the exam
 * indications and, for referenced exams, the external laboratories that have a current price.
 * Profiles also gather their non-cancelled member exams and the distinct specimens. Curve profiles
 * add the time catalogue, the curve price options and the curve saved on their exams. Everything
 * is assembled into one WorkOrderUpdateModel, and an unknown id yields an empty model instead of
 * null.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.Profiles;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Kernel.Domain.Services;

/// <summary>
/// Clase para gestión de servicios para la entidad Orden de Trabajo
/// </summary>
public partial class WorkOrderService : IWorkOrderService
{
  /// <summary>
  /// Returns the order with id_work_order prepared for editing. id_commercial_line is read only as
  /// a fallback when a curve profile has no current price for the order's branch; with the default
  /// 0, that fallback looks for rates whose commercial line is 0. All queries run one after another
  /// on the shared _context, several of them inside the loops, so the number of round trips grows
  /// with the count of exams and profiles.
  /// </summary>
  public async Task<WorkOrderUpdateModel> DetailWorkOrderById(int id_work_order, int id_commercial_line = 0)
    {
        // Eager loading brings in the navigations the loops below read directly: exam specimen,
        // exam price with its external laboratory, profile exams, profile price, patient gender,
        // company and branch. Without these includes, those properties would be null when read
        // further down.
        WorkOrder? workOrder = await _context.WorkOrder
                                    .Include(w => w.WorkOrderExams).ThenInclude(x => x.exam).ThenInclude(x => x.Specimen)
                                    .Include(w => w.WorkOrderProfiles).ThenInclude(w => w.profile).ThenInclude(p => p.ProfileExams).ThenInclude(w => w.Exam)
                                    .Include(w => w.WorkOrderExams).ThenInclude(w => w.Price).ThenInclude(x => x.ExternalLaboratories)
                                    .Include(w => w.WorkOrderProfiles).ThenInclude(w => w.ProfilePrice)
                                    .Include(w => w.patient).ThenInclude(w => w.Gender)
                                    .Include(w => w.company)
                                    .Include(w => w.branch)
                                    .FirstOrDefaultAsync(w => w.id_work_order == id_work_order);
        // When no order matches, every lookup is skipped and control falls through to the empty
        // model at the end.
        if (workOrder != null)
        {
            // Collects every devolution of this order, each tied to an order exam or an order
            // profile id, and passes them through unchanged as listdevolution.
            List<ListaDevolution> devolutions = await _context.WorkOrderDevolution.Where(x => x.id_work_order == workOrder.id_work_order)
               .Select(x => new ListaDevolution()
               {
                   id_work_order_devolution = x.id_work_order_devolution,
                   id_work_order_exam = x.id_work_order_exam,
                   id_work_order_profile = x.id_work_order_profile,
                   amount = x.amount,
                   iva = (decimal)x.iva,
                   discount_amount = x.discount_amount
               }).ToListAsync();
            // Payment amounts are rounded to whole units, e.g. 149.50 becomes 150 and 149.49
            // becomes 149. Math.Round uses banker's rounding, so 148.50 becomes 148. The second
            // Where runs after the projection because it filters on the pay method name. For a
            // company order only fully paid rows are kept. For a patient order a row is dropped
            // only when it is a "CREDITO" row already fully paid, as its payment has a row of its own.
            List<ListUpdatePayMethods> payMethods = await _context.WorkOrderPayments.Include(p => p.PayMethod)
                                    .Where(p => p.id_work_order == workOrder.id_work_order)
                                    .Select(p => new ListUpdatePayMethods()
                                    {
                                        name = p.PayMethod.name,
                                        id_work_order_pay = p.id_work_order_pay,
                                        id_work_order = p.id_work_order,
                                        id_pay_method = p.id_pay_method,
                                        amount = Convert.ToInt32(Math.Round(Convert.ToDouble(p.amount))),
                                        fully_paid = p.fully_paid,
                                    })
                                    .Where(x => workOrder.id_company != null ? x.fully_paid == true : (x.fully_paid == false || x.name != "CREDITO"))
                                    .ToListAsync();

            // Every doctor linked to the order is flattened into one row. The specialty name is
            // empty when the doctor has no specialty, and a null isCommercialPartner is reported
            // as false.
            List<ListDoctors> doctors = await _context.WorkOrderDoctors
                .Include(d => d.Doctor).ThenInclude(d => d.Specialty)
                .Where(d => d.id_work_order == workOrder.id_work_order)
                .Select(d => new ListDoctors()
                {
                    id_work_order_doctor = d.id_work_order_doctor,
                    id_doctor = d.id_doctor,
                    id_specialty = d.Doctor.id_specialty,
                    name_doctor = d.Doctor.name,
                    specialty = d.Doctor.Specialty != null ? d.Doctor.Specialty.name : "", 
                    email = d.Doctor.email,
                    professional_license = d.Doctor.professional_license,
                    phone = d.Doctor.phone,
                    address = d.Doctor.address,
                    isCommercialPartner = d.Doctor.isCommercialPartner == null ? false : (bool)d.Doctor.isCommercialPartner
                })
                .ToListAsync();

            // Receives one entry per non-cancelled standalone exam, then one per non-cancelled
            // profile, in that order; it is returned as ListTest.
            List<Kernel.Domain.DTO.Configuration.WorkOrder.ListTestUpdateViewModel> studies = new();
            // Indications grouped per standalone exam; an exam with no indications still gets an
            // entry with an empty list.
            List<ListIndications> listIndicationsExams = new();
            // Indications grouped per profile, each holding one inner entry per member exam.
            List<Kernel.Domain.DTO.Configuration.WorkOrder.ListIndicationProfile> listIndicationsProfile = new();
            // Nothing in this method changes this flag, so the returned model reports
            // checkDiscount as false.
            bool checkDiscount = false;
            DateTime birthday;
            int age;
            bool config_iva = Convert.ToBoolean(_config["ConfigPrices:iva"]);
            double value_iva = Convert.ToDouble(_config["ConfigPrices:value"]);

            if (workOrder.patient != null)
            {
                birthday = workOrder.patient.birthday;
                // Counts whole years: subtract the birth year, then take one off if today's day of
                // the year comes before the birthday's. Example: born in year Y on day 200 and
                // today is day 150 of year Y+30, so the age is 30 − 1 = 29.
                age = DateTime.Today.Year - birthday.Year - (DateTime.Today.DayOfYear < birthday.DayOfYear ? 1 : 0);
            }
            else
            {
                // Orders without a patient, such as company orders, report an age of 0.
                age = 0;
            }

            var listOfExams = workOrder.WorkOrderExams;

            foreach (var exam in listOfExams)
            {
              // Cancelled exams are left out of the result entirely, along with their discounts
              // and indications.
              if (!exam.is_canceled)
              {
                  // Exams that belong to a profile carry id_work_order_profile and are reloaded in
                  // the profile loop below, so only standalone exams are turned into study entries
                  // here.
                  if (exam.id_work_order_profile == null)
                  {

                      // These flags record which kinds of discount were found. The matching
                      // validation object is attached to the study only when its flag is set;
                      // otherwise that slot is null.
                      bool check_specail_discount = false;
                      bool check_agreement_discount = false;
                      bool check_common_discount = false;
                      ValidateSpecialDiscount validateSpecialDiscount = new ValidateSpecialDiscount();
                      ValidateAgreementDetail validateAgreementDetail = new ValidateAgreementDetail();
                      ValidateCommonDiscountDetail validateCommonDiscountDetail = new ValidateCommonDiscountDetail();
                      List<ValidExamExternalLaboratories> ListExternal = new List<ValidExamExternalLaboratories>();
                      // At most one discount row is read per exam. If several rows exist,
                      // FirstOrDefaultAsync returns one of them with no ordering applied.
                      WorkOrderDiscount? dsc = await this._context.WorkOrderDiscount
                  .Include(x => x.Agreement)
                  .FirstOrDefaultAsync(x => x.id_work_order_exam == exam.id_work_order_exam);

                      // The three checks below are independent. A row with more than one id set
                      // fills each matching object from the same percentage and amount.
                      if (dsc != null)
                      {
                          if (dsc.id_special_discount != null)
                          {
                              check_specail_discount = true;
                              validateSpecialDiscount.id_work_order_discount = dsc.id_work_order_discount;
                              validateSpecialDiscount.id_special_discount = (int)dsc.id_special_discount;
                              validateSpecialDiscount.percentage = dsc.percentage;
                              validateSpecialDiscount.amount = dsc.amount;
                          }

                          if (dsc.id_agreement != null)
                          {
                              check_agreement_discount = true;
                              validateAgreementDetail.id_work_order_discount = dsc.id_work_order_discount;
                              validateAgreementDetail.id_agreement = (int)dsc.id_agreement;
                              validateAgreementDetail.id_agreement_test_range = (int)dsc.id_agreement_test_range;
                              validateAgreementDetail.percentage = dsc.percentage;
                              validateAgreementDetail.amount = (decimal)dsc.amount;
                              // Restored agreement discounts are marked for automatic redemption
                              // so the client treats them as already applied.
                              validateAgreementDetail.auto_reedem = true;
                              validateAgreementDetail.contract_number = dsc.Agreement.contract_number;
                          }

                          if (dsc.id_common_discount != null)
                          {
                              check_common_discount = true;
                              validateCommonDiscountDetail.id_work_order_discount = dsc.id_work_order_discount;
                              validateCommonDiscountDetail.id_common_discount = (int)dsc.id_common_discount;
                              validateCommonDiscountDetail.auto_redeem = true;
                              validateCommonDiscountDetail.percentage_discount = dsc.percentage;
                              validateCommonDiscountDetail.amount = (decimal)dsc.amount;
                              // Both validity dates are set to today's date as yyyy-MM-dd, not to
                              // any range stored with the discount.
                              validateCommonDiscountDetail.valid_from = DateTime.Now.ToString("yyyy-MM-dd");
                              validateCommonDiscountDetail.valid_to = DateTime.Now.ToString("yyyy-MM-dd");
                          }
                      }
                      //[*]Add list of indications exam
                      List<WorkOrderTestIndications>? ind = await _context.ExamsIndications
                          .Include(x => x.ExamIndication)
                          .Where(x => x.id_exam == exam.exam.id_exam)
                          .Select(x => new WorkOrderTestIndications()
                          {
                              indication = x.ExamIndication.indication
                          })
                          .ToListAsync();

                      // Added for every standalone exam, even when ind is empty.
                      listIndicationsExams.Add(new ListIndications()
                      {
                          code = exam.exam.code,
                          name_exam = exam.exam.name,
                          list_indications = ind
                      });

                      //[*]Get exams external laboratories
                      if(exam.exam.is_referenced == true)
                      {
                        // Lists every external laboratory that has a price for this exam valid
                        // right now: from is in the past, and to is either open or in the future.
                        // The cheapest price comes first.
                        List<ValidExamExternalLaboratories> list_external_laboratories = await _context.Price
                        .Include(x => x.ExternalLaboratories)
                       .Where(x => x.id_exam == exam.exam.id_exam &&
                                   x.id_external_laboratory != null &&
                                   x.from <= DateTime.Now &&
                                   (x.to == null || x.to >= DateTime.Now))
                       .OrderBy(x => x.price)
                        .Select(x => new ValidExamExternalLaboratories()
                        {
                          id_external_laboratory = (int)x.id_external_laboratory,
                          id_price = x.id_price,
                          price = x.price,
                          name_external_laboratory = x.ExternalLaboratories.name,
                        })
                        .ToListAsync();

                      // Replaces the empty default. Exams that are not referenced keep an empty
                      // list, which is sent as null below.
                      ListExternal = list_external_laboratories;
                      }
                      // The price comes from the price row stored on the order exam, not from a
                      // fresh lookup. check_specimen is true when a specimen check date has been
                      // recorded.
                      studies.Add(new()
                      {
                          exist = true,
                          id_work_order_exam = exam.id_work_order_exam,
                          id_exam = exam.id_exam,
                          id_rate = exam.Price.id_rate,
                          id_price = exam.id_price,
                          id_external_laboratory = exam.Price.id_external_laboratory == null  ? null : exam.Price.id_external_laboratory,
                          code = exam.exam.code,
                          name = exam.exam.name,
                          abbreviation = exam.exam.abbreviation,
                          is_referenced = exam.exam.is_referenced,
                          is_urgent = exam.is_urgent,
                          is_curve = false,
                          observations_general = exam.workOrder.observations_general,

                          name_external_laboratory = exam.Price.ExternalLaboratories != null ? exam.Price.ExternalLaboratories.name : "",

                          price = exam.Price.price,
                          price_urgent = exam.price_urgent,
                          specimenExam = new ExamSpecimenViewModel()
                          {
                              check_specimen = exam.check_specimen_date != null ? true : false,
                              check_forwarded = exam.check_forwarded,
                              id_specimen = exam.exam.id_specimen,
                              specimen_name = exam.exam.Specimen.name
                          },
                          config_iva = config_iva,
                          value_iva = value_iva,
                          ValidateTestSpecialDiscount = check_specail_discount ? validateSpecialDiscount : null,
                          ValidateAgreementDiscount = check_agreement_discount ? validateAgreementDetail : null,
                          ValidateCommonDiscountDetail = check_common_discount ? validateCommonDiscountDetail : null,
                          ListExternalLaboratories = ListExternal.Count == 0 ? null : ListExternal,
                      });
                  }
              }
            }

            //Get list of profiles and exams
            var listOfProfiles = workOrder.WorkOrderProfiles;

            // Each profile is handled like an exam but also rebuilds its member exams, specimens
            // and curve data from separate queries.
            foreach (var profile in listOfProfiles)
            {
                // Cancelled profiles are left out, together with everything hanging from them.
                if (!profile.is_canceled)
                {
                    bool check_specail_discount = false;
                    bool check_agreement_discount = false;
                    bool check_common_discount = false;
                    ValidateSpecialDiscount validateSpecialDiscount = new ValidateSpecialDiscount();
                    ValidateAgreementDetail validateAgreementDetail = new ValidateAgreementDetail();
                    ValidateCommonDiscountDetail validateCommonDiscountDetail = new ValidateCommonDiscountDetail();
                    // Same discount lookup as for exams, keyed by the order profile id instead of
                    // the order exam id.
                    WorkOrderDiscount? dsc = await this._context.WorkOrderDiscount
                 .Include(x => x.Agreement)
                 .FirstOrDefaultAsync(x => x.id_work_order_profile == profile.id_work_order_profile);

                    if (dsc != null)
                    {
                        if(dsc.id_special_discount != null)
                        {
                            check_specail_discount = true;
                            validateSpecialDiscount.id_work_order_discount = dsc.id_work_order_discount;
                            validateSpecialDiscount.id_special_discount = (int)dsc.id_special_discount;
                            validateSpecialDiscount.percentage = dsc.percentage;
                            validateSpecialDiscount.amount = dsc.amount;
                        }

                        if(dsc.id_agreement != null)
                        {
                            check_agreement_discount = true;
                            validateAgreementDetail.id_work_order_discount = dsc.id_work_order_discount;
                            validateAgreementDetail.id_agreement = (int)dsc.id_agreement;
                            validateAgreementDetail.id_agreement_test_range = (int)dsc.id_agreement_test_range;
                            validateAgreementDetail.percentage = dsc.percentage;
                            validateAgreementDetail.amount = (decimal)dsc.amount;
                            validateAgreementDetail.auto_reedem = true;
                            validateAgreementDetail.contract_number = dsc.Agreement.contract_number;
                        }

                        if (dsc.id_common_discount != null)
                        {
                            check_common_discount = true;
                            validateCommonDiscountDetail.id_work_order_discount = dsc.id_work_order_discount;
                            validateCommonDiscountDetail.id_common_discount = (int)dsc.id_common_discount;
                            validateCommonDiscountDetail.auto_redeem = true;
                            validateCommonDiscountDetail.percentage_discount = dsc.percentage;
                            validateCommonDiscountDetail.amount = (decimal)dsc.amount;
                            validateCommonDiscountDetail.valid_from = DateTime.Now.ToString("yyyy-MM-dd");
                            validateCommonDiscountDetail.valid_to = DateTime.Now.ToString("yyyy-MM-dd");
                        }
                    }

                    // These accumulators are created fresh for each profile, so nothing carries
                    // over from one profile to the next.
                    List<ListIndications> listProfileIndications = new();
                    List<ExamSpecimenViewModel> listSpecimenViewModel = new();
                    // One curve object is shared by all member exams of the profile.
                    // id_work_order_exam stays 0 until a saved curve is found, and that 0 later
                    // decides whether workOrderCurves is sent as null.
                    WorkOrderEditProfileCurve workOrderEditProfileCurve = new WorkOrderEditProfileCurve();
                    List<CurveViewModel> listProfileCurves = new();
                    List<ListUpdateTimes> listTime = new();
                    List<ProfileExamViewModel> profileSelectedExams = new(); 

                    //Add List of profile curves
                    List<WorkOrderExam> getWokrOrderExams = await _context.WorkOrderExam
                                                            .Include(x => x.exam).ThenInclude(x => x.Specimen)
                                                            .Where(x => x.id_work_order_profile == profile.id_work_order_profile)
                                                            .Where(x => x.is_canceled == false)
                                                            .ToListAsync();

                    // Times, curve prices and saved curves matter only for curve profiles; for
                    // other profiles listTime and listProfileCurves stay empty.
                    if (profile.profile.is_curve)
                    {
                        //Add list times 
                        listTime = await _context.Times
                                    .Select(x => new ListUpdateTimes()
                                    {
                                        value = x.id_time,
                                        label = x.name
                                    })
                                    .ToListAsync();

                        // The current price for the profile is first looked up among rates of the
                        // order's branch. A price counts as current when from is in the past and
                        // to is either open or in the future.
                        Price? profile_priceQuery = await _context.Price
                            .Include(x => x.Rate)
                            .Where(p => p.Rate.id_branch == workOrder.id_branch)
                            .Where(p => p.id_profile == profile.id_profile)
                            .Where(p => p.from <= DateTime.Now && (p.to == null || p.to >= DateTime.Now))
                            .FirstOrDefaultAsync();

                        // 0 stands for no current price found, and it skips the curve price lookup
                        // below.
                        int profile_price = 0;

                        if (profile_priceQuery == null)
                        {
                            // Fallback when the branch has no current price: the lookup is
                            // repeated over rates of the commercial line passed in.
                            Price? profile_price2 = await _context.Price
                            .Include(x => x.Rate)
                            .Where(p => p.Rate.id_commercial_line == id_commercial_line)
                            .Where(p => p.id_profile == profile.id_profile)
                            .Where(p => p.from <= DateTime.Now && (p.to == null || p.to >= DateTime.Now))
                            .FirstOrDefaultAsync();

                            if (profile_price2 != null)
                            {
                                profile_price = profile_price2.id_price;
                            }
                                                    
                        }
                        else
                        {
                            profile_price = profile_priceQuery.id_price;
                        }

                        // Loads the curve price options for the chosen price. Each starts with
                        // exist false and is switched to true below when a saved curve refers to
                        // it.
                        if (profile_price != 0)
                        {
                            var getPriceProfile = _context.ProfileCurvePrices.Where(x => x.id_price == profile_price).Select(x => new CurveViewModel()
                            {
                                id_profile_curve_price = x.id_profile_curve_price,
                                id_price = x.id_price,
                                exist = false,
                                number_sampling = x.number_sampling,
                                price = (decimal)x.price,
                            });

                            // Materialised here so the same CurveViewModel instances can be
                            // flagged later while the exams' saved curves are read.
                            var dataCurve = await getPriceProfile.ToListAsync();

                            listProfileCurves.AddRange(dataCurve);
                        }
                    }               
                    //end profile curves

                    //Add indications of exams in each exam
                    foreach (var exam in getWokrOrderExams)
                    {
                        //Check if Exam is Curve
                        if (exam.curves != null)
                        {
                            //Setting data curve in object
                            List<WorkOrderCurveProfile>? curveExam = JsonConvert.DeserializeObject<List<WorkOrderCurveProfile>>(exam.curves);
                            //Curve List
                            if (curveExam.Count() > 0)
                            {
                                // Times are collected per exam and replace the shared curve's
                                // times after each exam's entries are read.
                                List<WorkOrderTimeCurveModel> list_times = new List<WorkOrderTimeCurveModel>();
                                foreach (WorkOrderCurveProfile c in curveExam)
                                {
                                    // Only the first curve entry seen across all member exams
                                    // fills the shared header. Later entries add their times only.
                                    if (workOrderEditProfileCurve.id_work_order_exam == 0)
                                    {
                                        workOrderEditProfileCurve.id_work_order_exam = exam.id_work_order_exam;
                                        workOrderEditProfileCurve.id_profile_curve_price = c.id_profile_curve_price;
                                        workOrderEditProfileCurve.id_price = c.id_price;
                                        workOrderEditProfileCurve.number_sampling = c.number_sampling;
                                        workOrderEditProfileCurve.price = c.price;
                                        workOrderEditProfileCurve.exist = true;

                                        //Add count the time sampling (Check if exist o some time sampling true)
                                        CurveViewModel? curve = listProfileCurves.Where(x => x.id_profile_curve_price == c.id_profile_curve_price).FirstOrDefault();

                                        // Marks the matching option as already chosen. When the
                                        // saved curve refers to an option that is no longer
                                        // listed, nothing is marked.
                                        if (curve != null)
                                        {
                                            curve.exist = true;
                                        }
                                    }
                                    // Every entry adds its time, including the one that filled the
                                    // header.
                                    list_times.Add(c.time);
                                }
                                // Assigned once per exam that has curve entries, so when several
                                // exams have them, the times of the last such exam remain.
                                workOrderEditProfileCurve.ListTimeCurves = list_times;
                            }
                        }
                        //List of examns
                        List<WorkOrderTestIndications>? indications = await _context.ExamsIndications
                                   .Include(x => x.ExamIndication)
                                   .Where(x => x.id_exam == exam.exam.id_exam)
                                   .Select
                                   (
                                        x => new WorkOrderTestIndications()
                                        {
                                            indication = x.ExamIndication.indication
                                        }
                                    ).ToListAsync();

                        // One indications entry per non-cancelled member exam, added even when the
                        // exam has none.
                        listProfileIndications.Add(new ListIndications()
                        {
                            code = exam.exam.code,
                            name_exam = exam.exam.name,
                            list_indications = indications
                        });

                        //Add list specimen exam
                        if (listSpecimenViewModel.Where(x => x.id_specimen == exam.exam.id_specimen).FirstOrDefault() == null)
                        {
                            // Specimens are listed once per id_specimen, and the first exam with
                            // that specimen supplies the check flags. Here check_specimen is the
                            // exam's own flag, while standalone exams derive it from the check
                            // date.
                            listSpecimenViewModel.Add(new ExamSpecimenViewModel()
                            {
                                check_specimen = exam.check_specimen,
                                id_specimen = exam.exam.id_specimen,
                                specimen_name = exam.exam.Specimen.name,
                                check_forwarded = exam.check_forwarded
                            });
                        }
                        // id_profile_exam is 0 because the entry is built from the order exam, not
                        // a profile definition row. The display name is the code in parentheses
                        // followed by the upper-cased name, e.g. code G1 with name glucosa gives
                        // (G1)GLUCOSA.
                        profileSelectedExams.Add(new ProfileExamViewModel()
                        {
                            id_profile_exam = 0,
                            id_exam = exam.id_exam,
                            name = $"({exam.exam.code}){exam.exam.name.ToUpper()}"
                        });
                    }

                    // Groups the member exam indications under the profile's code and name.
                    listIndicationsProfile.Add(new ListIndicationProfile()
                    {
                        code = profile.profile.code,
                        name = profile.profile.name,
                        list_indications = listProfileIndications
                    });


                    // The profile entry reuses the stored profile price. workOrderCurves is null
                    // unless a saved curve filled the shared object, while profileCurves and
                    // listTimes are sent even when empty.
                    studies.Add(new()
                    {
                        exist = true,
                        id_work_order_profile = profile.id_work_order_profile,
                        id_profile = profile.id_profile,
                        id_profile_price = profile.id_profile_price,
                        code = profile.profile.code,
                        name = profile.profile.name,
                        abbreviation = profile.profile.abbreviation,
                        is_urgent = profile.is_urgent,
                        is_curve = profile.profile.is_curve,
                        price = profile.ProfilePrice.price,
                        price_urgent = profile.price_urgent,
                        listSpecimen = listSpecimenViewModel,
                        workOrderCurves = workOrderEditProfileCurve.id_work_order_exam == 0 ? null : workOrderEditProfileCurve,
                        profileCurves = listProfileCurves,
                        listTimes = listTime,
                        listExams = profileSelectedExams,
                        config_iva = config_iva,
                        value_iva = value_iva,
                        ValidateTestSpecialDiscount = check_specail_discount ? validateSpecialDiscount : null,
                        ValidateAgreementDiscount = check_agreement_discount ? validateAgreementDetail : null,
                        ValidateCommonDiscountDetail = check_common_discount ? validateCommonDiscountDetail : null,
                    });
                }
            }
            //End

            return new WorkOrderUpdateModel()
            {
                id_work_order = workOrder.id_work_order,
                id_patient = workOrder.id_patient != null ? (int)workOrder.id_patient : 0,
                id_branch = workOrder.id_branch,
                id_company = workOrder.id_company,
                id_income_type = workOrder.id_income_type,
                id_special_discount = null,
                nim = workOrder.nim,
                name_priority_work_order = workOrder.id_work_order_priority == null ? "" : workOrder.WorkOrderPriority.name,
                observations = workOrder.observations,
                observations_sample = workOrder.observations_sample,
                observations_general = workOrder.observations_general,
                print_results = workOrder.print_results,
                send_whatsapp = workOrder.send_whatsapp,
                send_doctor = workOrder.send_doctor,
                results_partial = workOrder.results_partial,
                send_email = workOrder.send_email,
                //Patient Info
                name_patient = workOrder.patient != null ? workOrder.patient.name : workOrder.company.name,
                paternal_surname = workOrder.patient != null ? workOrder.patient.paternal_surname : "",
                maternal_surname = workOrder.patient != null ? (workOrder.patient.maternal_surname != null) &&  (workOrder.patient.maternal_surname != "NULL" )? workOrder.patient.maternal_surname: "" : "",
                birthday = workOrder.patient == null ? "Fecha Desconocida" : workOrder.patient.birthday.ToString("yyyy-MM-dd"),
                age = age,
                curp = workOrder.patient != null ? workOrder.patient.curp : null,
                gender = workOrder.patient != null ? workOrder.patient.Gender.name : "",
                phone = workOrder.patient != null ? workOrder.patient.phone : "",
                email = workOrder.patient != null ? workOrder.patient.email : "",
                is_complete = workOrder.patient != null ? workOrder.patient.is_complete : true,
                cp = workOrder.patient != null ? workOrder.patient.cp : "",
                address = workOrder.patient != null ? workOrder.patient.address : "",
                colony = workOrder.patient != null ? workOrder.patient.colony : "",
                name_branch = workOrder.patient != null ? workOrder.branch.name : "",
                name_company = workOrder.company != null ? workOrder.company.name : "",
                membership = workOrder.patient != null ? workOrder.patient.membership : "",
                config_iva = config_iva,
                value_iva = value_iva,
                //--End
                ListTest = studies,
                listIndicationsExams = listIndicationsExams,
                listIndicationsProfile = listIndicationsProfile,
                listPayMethods = payMethods,
                listDoctors = doctors,
                listdevolution = devolutions,
                paid = workOrder.paid,
                checkDiscount = checkDiscount,
                is_pay_for_company = workOrder.is_pay_for_company,
                required_invoice = workOrder.required_invoice
            };
        }

        // A missing order returns a default model rather than null, so callers get an object whose
        // id_work_order is 0.
        return new WorkOrderUpdateModel();
    }
}
