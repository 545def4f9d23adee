/*
 * Turns a quote and its microbiology sampling into a work order, writing all rows inside one
 * database transaction. The quote, its sampling, the sampling's detail samples and the quote's
 * branch are loaded first. The work order is then inserted with its status log. For each collected
 * sample, every quoted determination becomes exam rows: one exam, or one profile row plus one row
 * per exam in that profile. Each exam row gets a JSON exam log and any discount rows, and the
 * discounted prices are summed into a total. That total drives the payment rows, the transaction
 * is then committed, and any failure rolls everything back and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.ExamsLogs;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using DetailSample = Kernel.Entities.Configuration.Micro.DetailSample;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        //microbiologia
        #region MICRO

        public async Task<string> CreteMicro(CreateMicroModel model, int id_user)
        {
            // Convert.ToInt32 on a missing key (null string) yields 0, so an absent setting makes
            // the cash pay method id 0 rather than throwing. This id decides below whether change
            // is computed and which payment row has the change removed.
            int cash_id_pay_method = Convert.ToInt32(_config["ConfigApp:cash_id_pay_method"]);
            bool enable_toma = Convert.ToBoolean(_config["UseToma:enable_tracking_toma"]);
            // Tax percentage used only for the pending payment in the no-pay-method or company
            // branch; it is parsed with the current culture, and a missing key gives 0, meaning no
            // tax is added.
            double value_tax = Convert.ToDouble(_config["ConfigPrices:value"]);

            // Taken from the request rather than the quote; it is stored only on the payment rows
            // of the pay-method branch, while the work order itself uses the quote's branch.
            int id_branch = model.id_branch;

            // All lookups and not-found checks run before the transaction starts, so a missing
            // quote or sampling throws without anything having been written.
            Quoter quoter = await _context.Quoter.Where(x => x.id_quoter == model.id_quoter).
                              FirstOrDefaultAsync();
            if (quoter == null) throw new KernelNotFoundException($"No se encontro la cotización.");

            // Only the first sampling tied to the quote is used; its detail samples are the units
            // the rest of the method iterates over.
            Kernel.Entities.Configuration.Micro.Sampling sampling = await _context.MicSamplings.Where(x => x.id_quoter == quoter.id_quoter).FirstOrDefaultAsync();
            if (sampling == null) throw new KernelNotFoundException($"No se encontro el muestreo.");
            List<DetailSample> detail_samples = await _context.DetailSamples.Where(x => x.id_mic_sampling == sampling.id_mic_sampling).ToListAsync();

            // The branch is looked up from the quote's branch id, and its code becomes the prefix
            // of the order number.
            Branch branch = await _context.Branch.Where(x => x.id_branch == quoter.id_branch).FirstOrDefaultAsync();
            int id_WorkOrder = 0;
            // Both the order status and every exam status start at 1, and the order status log
            // below records the same value.
            int initStatus = 1;
            int id_estatus_exam = 1;

            WorkOrderLogs work_order_logs = null;
            // Reassigned each time a new exam log row is created, so after the loops it refers to
            // the last one added; it is declared outside the try block only for that shared use.
            WorkOrderExamLogs work_order_exam_logs = null;

            // Every SaveChanges below runs inside this transaction, so rows are written
            // immediately (giving generated ids for child rows) but stay uncommitted until
            // CommitAsync. The using declaration disposes the transaction when the method exits.
            using var transaction = _context.Database.BeginTransaction();

            try
            {
                // A single timestamp is used for both the daily number and the date part of the
                // order number, so the two cannot fall on different days.
                DateTime now = DateTime.Now;
                //generar OT
                string numberWorkOrder = _workOrderDayService.MakeNumberWorkOrder(branch.id_branch, now);

                // The order number is the branch code, then six digits of two-digit year, month
                // and day, then the sequence string returned by the day service.
                string nim = branch.code + now.ToString("yyMMdd") + numberWorkOrder;

                // A company id of 0 is stored as null. Income type is 3 for a quote without a
                // patient and 1 otherwise. The order counts as paid only when a company is
                // present, and email sending is enabled only when the quote has an email.
                WorkOrder new_work_order = new WorkOrder
                {
                    id_patient = quoter.id_patient != null ? quoter.id_patient : null,
                    id_branch = (int)quoter.id_branch,
                    id_company = (quoter.id_company == null || quoter.id_company == 0) ? null : quoter.id_company,
                    id_income_type = (quoter.id_patient == null) ? 3 : 1,
                    id_work_order_priority = null,
                    id_user = id_user,
                    nim = nim,
                    medical_order = "",
                    observations = quoter.observations,
                    observations_sample = "",
                    observations_general = "",
                    print_results = true,
                    send_email = quoter.email != null ? true : false,
                    send_whatsapp = false,
                    send_doctor = false,
                    results_partial = true,
                    id_estatus_order = initStatus,
                    paid = (quoter.id_company == null || quoter.id_company == 0) ? false : true,
                    is_micro = true,
                    is_pay_for_company = (quoter.id_patient != null) ? true : false,
                    required_invoice = (quoter.id_patient != null) ? true : false,

                };
                _context.WorkOrder.Add(new_work_order);
                // Saved at once so the database-generated id_work_order is available for the log,
                // exam, profile and payment rows that reference it.
                await _context.SaveChangesAsync();

                // Status log entry for the new order, using the same initial status 1 as the order
                // itself.
                work_order_logs = new WorkOrderLogs
                {
                    id_work_order = new_work_order.id_work_order,
                    id_estatus = 1,
                    id_user = id_user
                };

                _context.Work_Order_Logs.Add(work_order_logs);
                _context.SaveChanges();



                // After the save this holds the generated key; a value of 0 means no id came back
                // and the exam and payment steps are skipped.
                id_WorkOrder = new_work_order.id_work_order;

                List<int> list_exams_not_tracking = new List<int>();
                List<int> list_exams_tracking = new List<int>();

                if (id_WorkOrder != 0)
                {
                    // Stamping used_at marks the quote as consumed by this order, and the stamp is
                    // saved inside the same transaction.
                    quoter.used_at = DateTime.Now;
                    await _context.SaveChangesAsync();
                    // Running sum of the discounted price of every determination of every
                    // collected sample, for exams and profiles alike; the payment amounts and the
                    // change are computed from it.
                    decimal total = 0.0M;

                    foreach (DetailSample detailSample in detail_samples)
                    {
                        // Samples flagged not_collected produce no exams and add nothing to the
                        // total.
                        if (detailSample.not_collected == false)
                        {
                            // Determinations are reached through the sample's quoter type sample
                            // id, so each sample yields only the determinations quoted for that
                            // sample type.
                            List<QuoterDeterDetails> detalles = await _context.QuoterDeterDetails.Where(x => x.id_quoter_type_samples == detailSample.id_quoter_type_sample).ToListAsync();

                            foreach (QuoterDeterDetails quoterDeterDetail in detalles)
                            {
                                QuoterDeterminations quoter_determination = await _context.QuoterDeterminations.Where(x => x.id_quoter_determination == quoterDeterDetail.id_quoter_determination).FirstOrDefaultAsync();
                                // price_discount is added once per determination, including
                                // profiles, so a profile contributes its determination price and
                                // not the sum of its exams.
                                total += quoter_determination.price_discount;

                                // A determination with an exam id becomes a single exam row; one
                                // without is treated as a profile and expanded into its member
                                // exams below.
                                if (quoter_determination.id_exam != null)
                                {
                                    //buscamos el metodo del examen
                                    ExamMethod examMethod = await _context.ExamMethods.Where(x => x.id_exam == quoter_determination.id_exam && x.firstOption == true && x.is_active == true).FirstOrDefaultAsync();

                                    // The specimen is marked as checked, with the sample's
                                    // collection date, and the row is tied to the detail sample.
                                    // The method is the active exam method flagged as first
                                    // option.
                                    WorkOrderExam new_work_order_exam = new WorkOrderExam
                                    {
                                        id_work_order = (int)new_work_order.id_work_order,
                                        id_work_order_profile = null,
                                        id_exam = (int)quoter_determination.id_exam,
                                        id_price = quoter_determination.id_price,
                                        price_exam_profile = null,
                                        check_specimen = true,
                                        check_specimen_date = detailSample.date_collected,
                                        is_urgent = false,
                                        comment = null,
                                        curves = null,
                                        is_canceled = false,
                                        price_urgent = 0.00m,
                                        id_estatus_exam = id_estatus_exam,
                                        is_wo_modified = false,
                                        refused_check_specimen = false,
                                        id_mic_detail_sample = detailSample.id_mic_detail_sample,
                                        id_exam_method = examMethod.id_exam_method,
                                    };
                                    _context.WorkOrderExam.Add(new_work_order_exam);
                                    // Saved before building the log so the generated
                                    // id_work_order_exam can be used to look up and key the exam
                                    // log row.
                                    await _context.SaveChangesAsync();

                                    List<ExamLog> examlogs = new List<ExamLog>();

                                    // Looks for an existing log row for this exam id; the branches
                                    // below either create a new row or append to the JSON stored
                                    // in an existing one.
                                    WorkOrderExamLogs exam_logs = await _context.WorkOrderExamLog.Where(x => x.id_work_order_exam == new_work_order_exam.id_work_order_exam).FirstOrDefaultAsync();

                                    // created_at is kept as formatted text with a 12-hour clock
                                    // and an AM/PM marker, not as a DateTime. Analyte ids are 0
                                    // and capture is "N/A", so this entry is an exam-level status
                                    // record.
                                    ExamLog log = new ExamLog
                                    {
                                        created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                                        id_estatus = id_estatus_exam,
                                        id_user = id_user,
                                        id_exam = (int)new_work_order_exam.id_exam,
                                        capture = "N/A",
                                        id_exam_method = examMethod.id_exam_method,
                                        id_type_analyte = 0,
                                        id_analyte = 0
                                    };

                                    if (exam_logs != null)
                                    {
                                        // An existing row whose logs are null is not filled in
                                        // place; a separate new row holding a one-entry JSON array
                                        // is added instead.
                                        if (exam_logs.logs == null)
                                        {
                                            examlogs.Add(log);

                                            string jsonNewExam = JsonConvert.SerializeObject(examlogs);

                                            work_order_exam_logs = new WorkOrderExamLogs
                                            {
                                                id_work_order = new_work_order.id_work_order,
                                                id_work_order_exam = new_work_order_exam.id_work_order_exam,
                                                logs = jsonNewExam
                                            };
                                            _context.WorkOrderExamLog.Add(work_order_exam_logs);
                                            _context.SaveChanges();
                                        }
                                        else
                                        {
                                            // With existing logs, the stored JSON array is read
                                            // back, the new entry is appended and the whole array
                                            // is serialized back onto the same tracked row.
                                            examlogs = JsonConvert.DeserializeObject<List<ExamLog>>(exam_logs.logs);
                                            examlogs.Add(log);

                                            string jsonNewExam = JsonConvert.SerializeObject(examlogs);

                                            exam_logs.id_work_order = new_work_order.id_work_order;
                                            exam_logs.id_work_order_exam = new_work_order_exam.id_work_order_exam;
                                            exam_logs.logs = jsonNewExam;
                                            await _context.SaveChangesAsync();
                                        }
                                    }
                                    else
                                    {
                                        // No existing row: a fresh row is created whose logs field
                                        // is a JSON array holding just this entry.
                                        examlogs.Add(log);

                                        string jsonNewExam = JsonConvert.SerializeObject(examlogs);

                                        work_order_exam_logs = new WorkOrderExamLogs
                                        {
                                            id_work_order = new_work_order.id_work_order,
                                            id_work_order_exam = new_work_order_exam.id_work_order_exam,
                                            logs = jsonNewExam
                                        };
                                        _context.WorkOrderExamLog.Add(work_order_exam_logs);
                                        _context.SaveChanges();
                                    }

                                    // An agreement discount is recorded through the chain
                                    // agreement, then its first agreement test, then that test's
                                    // most recent range by created_at, whose id is stored on the
                                    // discount row.
                                    if (quoter_determination.id_discount > 0)
                                    {
                                        var agremment = await _context.Agreements.Where(x => x.id_agreement == quoter_determination.id_discount).FirstOrDefaultAsync();

                                        var agremment_test = await _context.AgreementTests.Where(x => x.id_agreement == agremment.id_agreement).FirstOrDefaultAsync();

                                        var range = await _context.AgreementTestRange
                                             .Where(x => x.id_agreement_test == agremment_test.id_agreement_test)
                                             .OrderByDescending(x => x.created_at)
                                             .FirstOrDefaultAsync();

                                        // amount is the money taken off the list price: a price of
                                        // 200 with a price_discount of 150 records 50, alongside
                                        // the quote's percentage.
                                        WorkOrderDiscount wodis = new WorkOrderDiscount
                                        {
                                            id_work_order_exam = new_work_order_exam.id_work_order_exam,
                                            id_agreement = quoter_determination.id_discount,
                                            id_agreement_test_range = range.id_agreement_test_ranges,
                                            amount = (quoter_determination.price - quoter_determination.price_discount),
                                            percentage = (float)quoter_determination.percentage_discount
                                        };

                                        _context.WorkOrderDiscount.Add(wodis);
                                        await _context.SaveChangesAsync();
                                    }

                                    // price_discount_par is nullable, and a lifted comparison with
                                    // null is false, so this runs only when a special price is
                                    // present and above zero; that is what makes the .Value reads
                                    // below valid.
                                    if (quoter_determination.price_discount_par > default(decimal))
                                    {

                                        // Special-price discount rows carry id_special_discount 0
                                        // and no agreement; amount is the list price minus the
                                        // special price, with the quote's special-discount
                                        // percentage.
                                        WorkOrderDiscount wodispar = new WorkOrderDiscount
                                        {
                                            id_work_order_exam = new_work_order_exam.id_work_order_exam,
                                            id_special_discount = 0,
                                            amount = (quoter_determination.price - quoter_determination.price_discount_par.Value),
                                            percentage = (float)quoter_determination.discount_par.Value
                                        };

                                        _context.WorkOrderDiscount.Add(wodispar);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                                else
                                {
                                    // Member exams of the profile; the profile price is the latest
                                    // one (highest id) for this profile under the commercial line
                                    // given in the request.
                                    List<ProfileExam> examenes_perfil = await _context.ProfileExams
                                    .Where(x => x.id_profile == quoter_determination.id_profile).ToListAsync();

                                    //extraemos el precio
                                    ProfilePrices price_profile = await _context.ProfilePrices
                                            .Where(x => x.id_profile == quoter_determination.id_profile && x.id_commercial_line == model.id_commercial_line)
                                            .OrderByDescending(x => x.id_profile_price)
                                            .FirstOrDefaultAsync();

                                    // A single profile row is created per determination, and its
                                    // generated id then groups every exam row created in the loop
                                    // below.
                                    WorkOrderProfile new_work_order_profile = new WorkOrderProfile
                                    {
                                        id_work_order = (int)new_work_order.id_work_order,
                                        id_profile = (int)quoter_determination.id_profile,
                                        id_profile_price = price_profile.id_profile_price,
                                        is_urgent = false,
                                        is_canceled = false,
                                        price_urgent = 0.00m,
                                        is_invoiced = false,
                                        enable_tax = false
                                    };
                                    _context.WorkOrderProfile.Add(new_work_order_profile);
                                    await _context.SaveChangesAsync();

                                    foreach (ProfileExam item in examenes_perfil)
                                    {
                                        //buscamos el metodo del examen
                                        ExamMethod examMethod = await _context.ExamMethods.Where(x => x.id_exam == item.id_exam && x.firstOption == true && x.is_active == true).FirstOrDefaultAsync();

                                        // Each member exam reuses the determination's price id and
                                        // the sample's collection date, and gets its own
                                        // first-option active method.
                                        WorkOrderExam new_work_order_exam = new WorkOrderExam
                                        {
                                            id_work_order = (int)new_work_order.id_work_order,
                                            id_work_order_profile = new_work_order_profile.id_work_order_profile,
                                            id_exam = item.id_exam,
                                            id_price = quoter_determination.id_price,
                                            price_exam_profile = null,
                                            check_specimen = true,
                                            check_specimen_date = detailSample.date_collected,
                                            is_urgent = false,
                                            comment = null,
                                            curves = null,
                                            is_canceled = false,
                                            price_urgent = 0.00m,
                                            id_estatus_exam = id_estatus_exam,
                                            is_wo_modified = false,
                                            refused_check_specimen = false,
                                            id_mic_detail_sample = detailSample.id_mic_detail_sample,
                                            id_exam_method = examMethod.id_exam_method,
                                        };
                                        _context.WorkOrderExam.Add(new_work_order_exam);
                                        await _context.SaveChangesAsync();

                                        List<ExamLog> examlogs_2 = new List<ExamLog>();
                                        // Same log handling as for single exams: create a
                                        // one-entry JSON row, or append to the array stored in an
                                        // existing row for this exam id.
                                        WorkOrderExamLogs exam_logs_2 = await _context.WorkOrderExamLog.Where(x => x.id_work_order_exam == new_work_order_exam.id_work_order_exam).FirstOrDefaultAsync();

                                        ExamLog log_2 = new ExamLog
                                        {
                                            created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                                            id_estatus = id_estatus_exam,
                                            id_user = id_user,
                                            id_exam = (int)new_work_order_exam.id_exam,
                                            capture = "N/A",
                                            id_exam_method = examMethod.id_exam_method,
                                            id_type_analyte = 0,
                                            id_analyte = 0
                                        };

                                        // The three cases mirror the single-exam path exactly, so
                                        // a change to the log format has to be made in both
                                        // places.
                                        if (exam_logs_2 != null)
                                        {
                                            if (exam_logs_2.logs == null)
                                            {
                                                examlogs_2.Add(log_2);

                                                string jsonNewExam = JsonConvert.SerializeObject(examlogs_2);

                                                work_order_exam_logs = new WorkOrderExamLogs
                                                {
                                                    id_work_order = new_work_order.id_work_order,
                                                    id_work_order_exam = new_work_order_exam.id_work_order_exam,
                                                    logs = jsonNewExam
                                                };
                                                _context.WorkOrderExamLog.Add(work_order_exam_logs);
                                                _context.SaveChanges();
                                            }
                                            else
                                            {
                                                examlogs_2 = JsonConvert.DeserializeObject<List<ExamLog>>(exam_logs_2.logs);
                                                examlogs_2.Add(log_2);

                                                string jsonNewExam = JsonConvert.SerializeObject(examlogs_2);

                                                exam_logs_2.id_work_order = new_work_order.id_work_order;
                                                exam_logs_2.id_work_order_exam = new_work_order_exam.id_work_order_exam;
                                                exam_logs_2.logs = jsonNewExam;
                                                await _context.SaveChangesAsync();
                                            }
                                        }
                                        else
                                        {
                                            examlogs_2.Add(log_2);

                                            string jsonNewExam = JsonConvert.SerializeObject(examlogs_2);

                                            work_order_exam_logs = new WorkOrderExamLogs
                                            {
                                                id_work_order = new_work_order.id_work_order,
                                                id_work_order_exam = new_work_order_exam.id_work_order_exam,
                                                logs = jsonNewExam
                                            };
                                            _context.WorkOrderExamLog.Add(work_order_exam_logs);
                                            _context.SaveChanges();
                                        }

                                        // Inside a profile, the discount rows carrying the
                                        // whole determination's discount amount are attached to the
                                        // first exam only (agreement and special discount alike).
                                        if (quoter_determination.id_discount > 0 && item == examenes_perfil[0])
                                        {
                                            // Runs once per profile, on its first exam; the
                                            // first-element test compares entity references from
                                            // the same list, and a profile with no exams gets no
                                            // discount rows at all.
                                            var agremment = await _context.Agreements.Where(x => x.id_agreement == quoter_determination.id_discount).FirstOrDefaultAsync();

                                            var agremment_test = await _context.AgreementTests.Where(x => x.id_agreement == agremment.id_agreement).FirstOrDefaultAsync();

                                            var range = await _context.AgreementTestRange
                                                 .Where(x => x.id_agreement_test == agremment_test.id_agreement_test)
                                                 .OrderByDescending(x => x.created_at)
                                                 .FirstOrDefaultAsync();

                                            // As with single exams, the amount is the list price
                                            // minus the discounted price of the whole
                                            // determination, not of the individual exam.
                                            WorkOrderDiscount wodis = new WorkOrderDiscount
                                            {
                                                id_work_order_exam = new_work_order_exam.id_work_order_exam,
                                                id_agreement = quoter_determination.id_discount,
                                                id_agreement_test_range = range.id_agreement_test_ranges,
                                                amount = (quoter_determination.price - quoter_determination.price_discount),
                                                percentage = (float)quoter_determination.percentage_discount
                                            };

                                            _context.WorkOrderDiscount.Add(wodis);
                                            await _context.SaveChangesAsync();
                                        }

                                        // Same special-price rule as for single exams, limited to
                                        // the profile's first exam so the determination's special
                                        // discount is not recorded once per member exam.
                                        if (quoter_determination.price_discount_par > default(decimal) && item == examenes_perfil[0])
                                        {

                                            WorkOrderDiscount wodispar = new WorkOrderDiscount
                                            {
                                                id_work_order_exam = new_work_order_exam.id_work_order_exam,
                                                id_special_discount = 0,
                                                amount = (quoter_determination.price - quoter_determination.price_discount_par.Value),
                                                percentage = (float)quoter_determination.discount_par.Value
                                            };

                                            _context.WorkOrderDiscount.Add(wodispar);
                                            await _context.SaveChangesAsync();
                                        }


                                    }

                                }
                            }
                        }
                    }

                    //el campo quoter.id_company es para saber si es un paciente sin convenio (0)
                    if (model.listPayMethods.Count >= 1 && (new_work_order.id_company == null || new_work_order.id_company == 0))
                    {
                        // Change is computed only when at least one listed method is the
                        // configured cash method; otherwise it stays 0 and every payment is stored
                        // as given.
                        decimal change = 0.0M;

                        if (model.listPayMethods.Where(p => p.id_pay_method == cash_id_pay_method).Any())
                        {
                            // All listed amounts count toward what was handed over, then the total
                            // and the request's iva are subtracted. Example: cash 500 plus card
                            // 200, total 600, iva 50 gives change 50.
                            change = model.listPayMethods.Sum(x => x.amount) - total;
                            change = change - model.iva;
                        }

                        // A negative result means the payments fall short, so change is floored at
                        // 0 and no amount is reduced.
                        change = (change < 0) ? 0 : change;

                        foreach (ListPayMethods payMethod in model.listPayMethods)
                        {
                            try
                            {
                                PayMethod pay = await _context.PayMethod.Where(x => x.id_pay_method == payMethod.id_pay_method).FirstOrDefaultAsync();

                                // Only the cash method has the change removed: in the example the
                                // cash payment is stored as 450 and the card as 200. A method
                                // named "CREDITO" is stored as not fully paid.
                                WorkOrderPayments new_payment = new WorkOrderPayments
                                {
                                    id_work_order = id_WorkOrder,
                                    id_pay_method = payMethod.id_pay_method,
                                    amount = payMethod.id_pay_method != cash_id_pay_method ? payMethod.amount : payMethod.amount - change,
                                    fully_paid = (pay.name == "CREDITO") ? false : true,
                                    id_user = id_user,
                                    id_branch = id_branch
                                };
                                _context.WorkOrderPayments.Add(new_payment);
                                await _context.SaveChangesAsync();
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }

                        }
                        // Commit happens here only after every payment row has been saved; any
                        // exception thrown above lands in the outer catch and rolls back.
                        await transaction.CommitAsync();
                    }
                    else
                    {
                        // Taken when there is a company or no pay methods: one pending payment
                        // with pay method id 10 for the total plus the configured tax, e.g. total
                        // 1000 with tax 16 gives 1160.
                        WorkOrderPayments new_payment = new WorkOrderPayments
                        {
                            id_work_order = (int)new_work_order.id_work_order,
                            id_pay_method = 10,
                            amount = total + (total * (decimal)value_tax / 100),
                            fully_paid = false,
                            id_user = id_user
                        };
                        _context.WorkOrderPayments.Add(new_payment);
                        await _context.SaveChangesAsync();

                        await transaction.CommitAsync();
                    }
                }
            }
            catch (Exception)
            {
                // Rolling back discards every row saved since BeginTransaction (order, logs,
                // exams, profiles, discounts, payments), and the bare throw rethrows while keeping
                // the original stack trace.
                await transaction.RollbackAsync();
                throw;
            }

            // The constant "OK" is returned on every path that does not throw; failures reach the
            // caller only as exceptions.
            return "OK";
        }
        #endregion
    }
}
