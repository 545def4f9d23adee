/*
 * Builds the edit-screen model for an existing work order from the stored order and several lookup
 * services. It loads the order, its payment methods and a doctor list, then walks every ordered
 * exam. Each exam takes one of three branches: profile, not in-house, or in-house. Each branch
 * calls the sample and pricing services with different arguments and sets different editability
 * flags. Each exam row then gets its specimen range, container, collection-time display parts and
 * pricing fields. The order header fields, the first "Special" discount and the collected lists
 * are copied onto the returned model.
 */
using ClosedXML.Excel;
using Kernel.Data;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.Profiles;
using Kernel.Domain.DTO.Configuration.Reports;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using static Kernel.Domain.Services.ExamService;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : Kernel.Domain.Interfaces.IWorkOrderService
    {
        /// <summary>
        /// The commercial line id is used only in the sample lookups, where it picks the specimen,
        /// range and container data that each exam row later reads.
        /// </summary>
        public async Task<WorkOrderUpdateModel> GetWorkOrderForUpdationRedesign(int id_work_order, int id_commercial_line)
        {
            // The model starts with a success message, and cancel_flag is turned on by any exam
            // whose status id is 5; nothing in the loop turns it off again.
            WorkOrderUpdateModel model = new()
            {
                success_msg = "Customer updated successfully",
            };

            List<ListTestUpdateViewModel> listTest = new List<ListTestUpdateViewModel>();
            List<ListIndications> ListIndications = new List<ListIndications>();
            List<ListIndicationProfile> ListIndicationProfile = new List<ListIndicationProfile>();
            int? id_customerDoctor = null;
            double net_value = (double)0;
            bool isAll = false;

            // The order's exams, profiles, customer and discounts are dereferenced below without
            // null checks, so the loaded order must carry these navigations.
            var workOrder = await _workOrderService.GetWorkOrderForUpdation(id_work_order);

            List<ListUpdatePayMethods> listPayMethod = new List<ListUpdatePayMethods>();
            listPayMethod = await _workOrderService.GetListUpdatePayMethod(id_work_order);

            List<ListDoctors> DocDDL = new List<ListDoctors>();
            // The doctor list is fetched with a null filter argument and handed to the model
            // unchanged as listDoctors.
            DocDDL = await _workOrderService.GetDoctors(null);

            foreach (WorkOrderExam exam in workOrder.WorkOrderExams)
            {
                // A view model and a sample list are built for each exam, and every branch below
                // reassigns profileCurve before it is read at the curve check.
                ListTestUpdateViewModel model1 = new ListTestUpdateViewModel();
                List<ExamSpecimenViewModel> listSample = new List<ExamSpecimenViewModel>();
                WorkOrderEditProfileCurve profileCurve = new WorkOrderEditProfileCurve();

                if (exam.Test_status_id == 5)
                {
                    model.cancel_flag = true;
                }
                if (exam.Test_type == "Profile")
                {
                    List<CurveViewModel> curveModel = new List<CurveViewModel>();

                    // Profile rows look up samples by profile id with no exam id, and take the
                    // rate and discount from the order's matching profile row. FirstOrDefault on
                    // that row throws if no profile with this id is on the order.
                    listSample = await _commonService.ValidSampleCentrifugWork((int)exam.Id_profile, null, (int)id_commercial_line, workOrder.Reference_date, "");
                    profileCurve = await _pricingService.GetCuveValue(workOrder.Id_customer, (int)exam.Id_profile, id_work_order, false, 0);
                    curveModel = await _pricingService.GetDiscountCurve((int)exam.Id_profile, (double)workOrder.WorkOrderProfiles.Where(x => x.Id_profile == exam.Id_profile).FirstOrDefault().Standard_rate, workOrder.Customer.Id_customer_category, workOrder.Id_bill_customer, workOrder.Gc_org_id,
                        workOrder.WorkOrderProfiles.Where(x => x.Id_profile == exam.Id_profile).FirstOrDefault().Discount_per, exam.Id_exam, workOrder.Id_doctor == null ? null : ((int)workOrder.Id_doctor), workOrder.Id_customer == null ? null : ((int)workOrder.Id_customer), false);
                    model1.test_mode_flag = true;
                    // When the curve list is non-empty, the value at index 5 is added. Otherwise
                    // the rate is reduced by a percentage taken from Discount_amount.
                    if (curveModel.Count() > 0)
                    {
                        net_value += curveModel[5].Net_value;
                    }
                    else
                    {
                        net_value += (double)exam.Standard_rate - ((double)exam.Standard_rate * (double)exam.Discount_amount) / 100;
                    }

                    // ListIndicationProfile acts as a seen-set, so a profile that spans several
                    // exam rows has its indications fetched only once. Only indications with an
                    // exam id are kept.
                    if (ListIndicationProfile.Where(x => x.Id_profile == exam.Id_profile).FirstOrDefault() == null)
                    {
                        ListIndications TestIndication = new ListIndications();
                        TestIndication.Id_profile = (int)exam.Id_profile;
                        List<WorkOrderTestIndications> Indication = await _commonService.getWorkOrderExamIndication((int)exam.Id_profile, id_work_order);
                        TestIndication.WorkOrderTestIndications = Indication.Where(a => a.Id_exam != null).ToList();

                        ListIndicationProfile.Add(new ListIndicationProfile
                        {
                            Id_profile = (int)exam.Id_profile,
                        });

                        ListIndications.Add(TestIndication);
                    }
                }
                else
                {
                    // Only an exam marked explicitly as not in-house takes this branch, and that
                    // branch is the only one that may leave the unit and the row editable.
                    if (exam.Is_inhouse == false)
                    {

                        List<ValidExamExternalLaboratories> validExamExternalLaboratories = new List<ValidExamExternalLaboratories>();
                        // A negative exam id keeps the row fully editable. A stored exam stays
                        // editable only if one of its unit assignments has department id 18, and
                        // otherwise the unit and edit-all are locked.
                        if (exam.Work_order_exam_id < 0)
                        {
                            model1.desable_unit = false;
                            model1.edit_all_flag = true;
                        }
                        else
                        {
                            var device = exam.ExamUnitAssignments.Where(x => x.Id_department.ToString() == "18");
                            if (device.Count() == 0)
                            {
                                model1.desable_unit = true;
                                model1.edit_all_flag = false;
                            }
                            else
                            {
                                model1.edit_all_flag = true;
                                model1.desable_unit = false;
                            }
                        }
                        // option_exam is true when the exam has at least one external laboratory
                        // entry.
                        validExamExternalLaboratories = await _commonService.ValidateExamExternalLaboratoryId((int)exam.Id_exam);
                        if (validExamExternalLaboratories.Count > 0)
                        {
                            model1.option_exam = true;
                        }
                        else
                        {
                            model1.option_exam = false;
                        }
                        List<CurveViewModel> curveModel = new List<CurveViewModel>();

                        // This branch passes true to both pricing calls and profile 0 to the
                        // discount curve, while the in-house branch passes false and the exam's
                        // own profile id.
                        profileCurve = await _pricingService.GetCuveValue(workOrder.Id_customer, exam.Id_exam, id_work_order, true, 0);
                        curveModel = await _pricingService.GetDiscountCurve(0, (double)exam.Standard_rate, workOrder.Customer.Id_customer_category, workOrder.Id_bill_customer, workOrder.Gc_org_id,
                        (double)exam.Discount_per, exam.Id_exam, workOrder.Id_doctor == null ? null : ((int)workOrder.Id_doctor), workOrder.Id_customer == null ? null : ((int)workOrder.Id_customer), true);
                        if (curveModel.Count() > 0)
                        {
                            net_value += curveModel[5].Net_value;
                        }
                        else
                        {
                            // The fallback applies Discount_per as a percentage. For example, a
                            // rate of 200 with 10 per cent gives 200 - 200*10/100 = 180.
                            net_value += (double)exam.Standard_rate - ((double)exam.Standard_rate * (double)exam.Discount_per) / 100;
                        }

                        // The sample lookup for this branch goes by exam id with profile 0.
                        listSample = await _commonService.ValidSampleCentrifugWork(0, (int)exam.Id_exam, (int)id_commercial_line, workOrder.Reference_date, "");

                    }
                    else
                    {
                        List<CurveViewModel> curveModel = new List<CurveViewModel>();

                        // The in-house path uses profile 0 and the exam id when the exam has no
                        // profile.
                        listSample = await _commonService.ValidSampleCentrifugWork(exam.Id_profile ?? 0, exam.Id_profile == null ? (int?)exam.Id_exam : null, (int)id_commercial_line, workOrder.Reference_date, "");
                        profileCurve = await _pricingService.GetCuveValue(workOrder.Id_customer, exam.Id_exam, id_work_order, false, 0);
                        curveModel = await _pricingService.GetDiscountCurve(exam.Id_profile ?? 0, (double)exam.Standard_rate, workOrder.Customer.Id_customer_category, workOrder.Id_bill_customer, workOrder.Gc_org_id,
                        (double)exam.Discount_per, exam.Id_exam, workOrder.Id_doctor == null ? null : ((int)workOrder.Id_doctor), workOrder.Id_customer == null ? null : ((int)workOrder.Id_customer), false);
                        // In-house exams always lock the unit and edit-all, whatever their ids or
                        // assignments.
                        model1.desable_unit = true;
                        model1.edit_all_flag = false;
                        if (curveModel.Count() > 0)
                        {
                            net_value += curveModel[5].Net_value;
                        }
                        else
                        {
                            net_value += (double)exam.Standard_rate - ((double)exam.Standard_rate * (double)exam.Discount_per) / 100;
                        }

                    }
                }

                model1.work_order_id = exam.Id_work_order;
                model1.test_type = exam.Test_type;
                model1.id_exam = exam.Id_exam;
                model1.id_profile = exam.Id_profile;
                // The report name is the exam's display name when the exam id is -1 or the exam
                // has no profile; otherwise it is the profile name.
                model1.separate_report_name = exam.Id_exam == -1 ? exam.Exam.Display_name : (exam.Id_profile == null ? exam.Exam.Display_name : exam.Profile.ProfileName);
                model1.id_method = exam.Id_method;
                model1.id_sample = exam.Id_sample;
                model1.id_specimen = exam.Id_specimen;
                // The specimen range and container come from the sample entry that matches the
                // exam's specimen. If the lookup returned no such entry, FirstOrDefault yields
                // null and these lines throw.
                model1.id_spec_start = (int)listSample.Where(x => x.id_specimen == exam.Id_specimen).FirstOrDefault().id_spec_start;
                model1.id_spec_end = (int)listSample.Where(x => x.id_specimen == exam.Id_specimen).FirstOrDefault().id_spec_end;
                model1.id_containeer = (int)listSample.Where(x => x.id_specimen == exam.Id_specimen).FirstOrDefault().id_container;
                // A missing barcode count becomes 0, and otherwise the stored value is converted
                // to a double.
                model1.barcode_count = Convert.ToDouble(exam.No_of_barcode == null ? "0" : exam.No_of_barcode);
                model1.no_of_containers = (int)exam.No_of_containers;
                model1.daily_internal_no = exam.Daily_internal_no;
                // With no expected collection time, time is zero and dateTime falls back to the
                // order's collection date. Otherwise dateTime is today at that time of day.
                TimeSpan time = exam.Expected_collection_time.GetValueOrDefault();
                DateTime dateTime = exam.Expected_collection_time == null ? workOrder.Collection_date : DateTime.Today + time;
                int hour = 0;

                // hour is a 12-hour value only when an expected time exists. For example, 14:30
                // gives 2, while 0 and 12 stay as they are. With no expected time, hour stays 0
                // even though m and pm come from the collection date.
                if (exam.Expected_collection_time != null)
                {
                    DateTime dateTime1;
                    dateTime1 = DateTime.Today + time;
                    hour = dateTime1.Hour > 12 ? dateTime1.Hour - 12 : dateTime1.Hour;
                }

                // The hour and minute strings are zero-padded to two digits, so 9:05 gives "09"
                // and "05", and a missing time gives "00" and "00".
                model1.h_unit = time.Hours < 10 ? "0" + time.Hours : time.Hours.ToString();
                model1.m_unit = time.Minutes < 10 ? "0" + time.Minutes : time.Minutes.ToString();
                // time uses the 24-hour clock, while h, m and pm give the same moment split for a
                // 12-hour picker.
                model1.time = dateTime.ToString("HH:mm");
                model1.h = hour;
                model1.m = dateTime.Minute;
                model1.pm = dateTime.Hour >= 12 ? "PM" : "AM";
                model1.barcodes = exam.Barcode;
                model1.is_discount = exam.Is_discount_enabled;
                model1.discountAmt = exam.Discount_amount;
                model1.discountPer = exam.Discount_per;
                model1.standardRate = (double)exam.Standard_rate;
                model1.amount_received = exam.Amount_received;
                model1.issue_amount = exam.Issue_amount;
                model1.required = exam.Required;
                model1.is_note = false;
                model1.save_order_id = exam.Id_work_order.ToString();
                // A curve of 0 is sent as null, so only a non-zero curve reaches the client.
                if (profileCurve.Curve != 0)
                    model1.curve = profileCurve.Curve;
                else
                    model1.curve = null;
                model1.is_reflex_exam = exam.IsReflexExam;
                model1.is_created_exam = exam.IsCreatedExam;

                listTest.Add(model1);
            }


            List<ListUpdateTimes> TimeDDL = await _workOrderService.ListTimes();

            // Only the first discount of type "Special" is used. Its presence sets isDiscount and
            // fills the customer-doctor, bill-customer and plan-index fields; with no such
            // discount these are null or an empty string.
            WorkOrderDiscount discount_list = workOrder.WorkOrderDiscounts.Where(x => x.Discount_type == "Special").FirstOrDefault();

            // The reference date is formatted as two-digit day, abbreviated month name and
            // four-digit year, using the current culture's month names.
            model.reference_date = workOrder.Reference_date.ToString("dd MMM yyyy");
            model.id_doctor = workOrder.Id_doctor;
            model.doctor_mobile_no = workOrder.Doctor_mobile_no;
            model.doctor_email_id = workOrder.Doctor_email_id;
            model.doctor_postal_address = workOrder.Doctor_postal_address;
            model.organization_postal_address = workOrder.Organization_postal_address;
            model.email_flag = workOrder.Email_flag;
            model.remarks = workOrder.Remarks;
            model.barcode = workOrder.Barcode;
            model.distance = workOrder.Distance;
            model.no_of_samples = workOrder.No_of_samples;
            model.visit_id = workOrder.Visit_id;
            TimeSpan collectionTime = workOrder.Collection_date.TimeOfDay;
            // The collection time is converted to 12-hour form in the same way as exam times, so
            // 13:15 gives h 1, m 15 and "PM". Midnight gives h 0 with "AM".
            int colHour = collectionTime.Hours > 12 ? collectionTime.Hours - 12 : collectionTime.Hours;
            model.h = colHour;
            model.m = workOrder.Collection_date.Minute;
            model.pm = workOrder.Collection_date.Hour >= 12 ? "PM" : "AM";
            model.mode_of_service = workOrder.Collection_mode;
            model.payTm = workOrder.Payment_mode;
            // Order totals are cast to decimal for the model.
            model.gross_amount = (decimal)workOrder.Gross_amt;
            model.Item_level_Disc_amt = (decimal)workOrder.ItemLevelTotalDiscountAmt;
            model.net_amount = (decimal)workOrder.Net_amt;
            model.paid_amount = (decimal)workOrder.Paid_amt;
            model.due_amount = (decimal)workOrder.Due_amt;
            model.bill_signature = workOrder.Bill_signature;
            model.signature_name = workOrder.Signature_name;
            model.signature_date = workOrder.Signature_date;
            model.isDiscount = discount_list == null ? false : true;
            model.isNMI = false;
            model.id_customerDoctor_discount = discount_list == null ? null : discount_list.Id_customer_doctor;
            model.id_billCustomer_discount = discount_list == null ? null : discount_list.Id_bill_customer;
            model.discountPlanIndex = discount_list == null ? "" : discount_list.Discount_plan_index;
            model.customerName = workOrder.Customer.Customer_name;
            // customerDoctorId repeats the order's doctor id, giving null when no doctor is set.
            model.customerDoctorId = workOrder.Id_doctor == null ? null : (int)workOrder.Id_doctor;
            model.billCustomerId = workOrder.Id_bill_customer;
            model.send_mail_res = workOrder.IsSendEMail;
            model.send_mail_bill = workOrder.IsSendBill;
            model.working_place_org_id = workOrder.Working_place_org_id;
            // The lists built in the exam loop, together with the payment methods and doctors
            // loaded at the start, are attached last.
            model.ListTest = listTest;
            model.listIndicationsExams = ListIndications;
            model.listIndicationsProfile = ListIndicationProfile;
            model.listPayMethods = listPayMethod;
            model.listDoctors = DocDDL;

            return model;
        }
    }
}
