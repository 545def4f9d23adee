/*
 * Part of the work-order service that reports exams still waiting for results or validation, saves
 * a print comment on a work order, records refunds, and queues ticket printing.
 * ListNimNotValidations builds the pending report by querying _context.
 * DownloadReportNimNotValidation turns that report into a PDF or Excel file through the create
 * utilities. SaveDevolution cancels exams or profiles, writes devolution rows and drops their
 * discounts. It then edits or deletes payments and may mark the work order paid.
 * print_ticket_update asks _printTicketService for files, stores printer tasks and pings the
 * printer API from _config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Exceptions;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Utilities;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate;
using Kernel.Entities.Configuration;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        /// <summary>
        /// Builds every work order with its exams and each exam's catalog analytes, then prunes the
        /// list in memory. Validated analytes are removed, then exams left with no analytes, then
        /// work orders left with no exams. What remains carries a status text on each pending
        /// analyte.
        /// </summary>
        public async Task<List<ListNimNotValidation>> ListNimNotValidations(string date_from = null, string date_to = null)
        {

            // Every analyte starts with an empty status, which the loop below fills in for
            // analytes that stay in the list.
            var search = _context.WorkOrder.Include(w => w.WorkOrderExams).Select(w => new ListNimNotValidation
            {
                id_work_order = w.id_work_order,
                nim = w.nim,
                created_at = w.created_at,
                ListTestNotValidations = w.WorkOrderExams.Select(we => new ListTestNotValidation
                {
                    id_work_order_exam = we.id_work_order_exam,
                    id_exam = we.id_exam,
                    id_profile = we.workOrderProfile.id_profile,
                    name = we.exam.name,
                    code = we.exam.code,
                    ListAnalitesNotValidations = we.exam.Analytes.Select(a => new ListAnalitesNotValidation
                    {
                        id_analyte = a.id_analyte,
                        code = a.code,
                        name = a.name,
                        status = ""
                    }).ToList()
                }).ToList()
            }).AsQueryable();
            // The filter needs both bounds. If only one date is given, no filter is applied and
            // all work orders are returned.
            if (!string.IsNullOrEmpty(date_from) && !string.IsNullOrEmpty(date_to))
            {
                // Only the calendar day is compared, so both bounds are inclusive and time of day
                // is ignored. Passing the same day twice returns that day's work orders.
                // DateTime.Parse throws on a string it cannot read.
                search = search.Where(w => w.created_at.Date >= DateTime.Parse(date_from).Date && w.created_at.Date <= DateTime.Parse(date_to).Date);
            }

            // ToList runs the query so the loops can change the lists in memory. From here on,
            // each exam costs one extra query, and each analyte under a found result costs
            // another.
            var tmpList = search.ToList();
            // Ids of work orders whose exams were all removed. They are collected here and removed
            // after the loop, because tmpList cannot change while it is being enumerated.
            List<int> workOrderEmpty = new List<int>();
            foreach (var work in tmpList)
            {
                // Holds id_work_order_exam values of exams whose analytes were all validated, so
                // they can be removed after the inner loop.
                List<int> listIdWorkOrder = new List<int>();
                foreach (var test in work.ListTestNotValidations)
                {
                    //Verficar si el analito esta vacio
                    var validResult = await _context.WorkOrderExamResult.Where(we => we.id_work_order_exam == test.id_work_order_exam).FirstOrDefaultAsync();
                    List<int> listAnalite = new List<int>();

                    // With no result row, every analyte of the exam gets "Analito sin resultado"
                    // and stays. The first matching result row is taken with no ordering.
                    if (validResult != null)
                    {
                        foreach (var analyte in test.ListAnalitesNotValidations)
                        {
                            //Verificamos si el analito esta validado
                            var v_analyte = await _context.WorkOrderExamAnalyte.Where(wa => wa.id_analyte == analyte.id_analyte && wa.id_work_order_exam_result == validResult.id_work_order_exam_result).OrderByDescending(wa => wa.id_work_order_exam_analyte).FirstOrDefaultAsync();
                            // Only the newest analyte row (highest id) decides. A row with a
                            // validation date, or without one but with a validating user, counts
                            // as validated and goes into listAnalite. A row with neither is marked
                            // "Analito sin validar", and no row at all gives "Analito sin
                            // resultado".
                            if (v_analyte != null)
                            {
                                if (!v_analyte.date_validation.HasValue)
                                {
                                    if (!v_analyte.id_user_validation.HasValue)
                                    {
                                        analyte.status = "Analito sin validar";
                                        // continue only moves on to the next analyte; the marked
                                        // analyte stays in the list.
                                        continue;
                                    }
                                    else
                                    {
                                        listAnalite.Add(v_analyte.id_analyte.Value);
                                    }
                                }
                                else
                                {
                                    listAnalite.Add(v_analyte.id_analyte.Value);
                                }
                            }
                            else
                            {
                                analyte.status = "Analito sin resultado";

                                continue;
                            }
                        }
                    }
                    else
                    {
                        foreach (var analyte in test.ListAnalitesNotValidations)
                        {
                            analyte.status = "Analito sin resultado";
                        }
                    }

                    // Drops the validated analytes by id. For example, an exam with three
                    // analytes, two of them validated, keeps the third with its status.
                    test.ListAnalitesNotValidations.RemoveAll(wa => listAnalite.Contains(wa.id_analyte));
                    // An exam with nothing left is queued for removal. This includes an exam whose
                    // catalog lists no analytes at all, since its list starts empty.
                    if (test.ListAnalitesNotValidations.Count == 0)
                    {
                        listIdWorkOrder.Add(test.id_work_order_exam);
                        continue;
                    }
                }
                // Same pruning one level up: a work order keeps only exams that still have pending
                // analytes.
                work.ListTestNotValidations.RemoveAll(t => listIdWorkOrder.Contains(t.id_work_order_exam));
                if (work.ListTestNotValidations.Count == 0)
                {
                    workOrderEmpty.Add(work.id_work_order);
                    continue;
                }
            }
            // The result holds only work orders with at least one analyte lacking a result or
            // validation.
            tmpList.RemoveAll(t => workOrderEmpty.Contains(t.id_work_order));
            return tmpList;
        }

        /// <summary>
        /// Reuses the pending report and throws KernelForbiddenException when it is empty. If both
        /// flags are set, both utilities run and the Excel name is returned. If neither is set, the
        /// empty name is returned.
        /// </summary>
        public async Task<string> DownloadReportNimNotValidation(string date_from = null, string date_to = null, bool downloadPdf = false, bool downloadExcel = false)
        {
            var nimNotValidate = await ListNimNotValidations( date_from, date_to);
            if (nimNotValidate.Count == 0)
            {
                throw new KernelForbiddenException("No hay ingresos de pacientes");
            }
            string fileName = "";
            if (downloadPdf)
            {
                fileName = await _createPdfUtility.CreateWorkOrderNimNotValidations(nimNotValidate, _context, _config);
            }
            if (downloadExcel)
            {
                fileName = await _createExcelUtility.CreateWorkOrderNotValidations(nimNotValidate, _context);
            }
            return fileName;

        }

        /// <summary>
        /// Overwrites comments_print_result with the given comment, replacing any earlier text. It
        /// throws KernelNotFoundException when the work order id matches nothing.
        /// </summary>
        public async Task SaveGlobalCommentsWorkOrder(WorkOrderComments model)
        {
            var admission = await _context.WorkOrder.Where(x => x.id_work_order == model.id_work_order).FirstOrDefaultAsync();

            if (admission == null)
            {
                throw new KernelNotFoundException("No se encontro la admisión");
            }

            admission.comments_print_result = model.comment;

            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Processes refunds in two phases. It first cancels each listed exam or profile and
        /// records a devolution for it. It then applies payment edits and deletions, and marks a
        /// work order paid once it has no credit payment left.
        /// </summary>
        public async Task SaveDevolution(WorkOrderSaveDevolution model)
        {
            // The work order must exist before any change is made; the exam and profile lookups
            // below do not check that they belong to it.
            var workOrder = await _context.WorkOrder.Where(x => x.id_work_order == model.listDevolutions.id_work_order).FirstOrDefaultAsync();
            if (workOrder == null)
            {
                throw new KernelNotFoundException("No se encontro la admisión");
            }
            try
            {
                // Each entry targets either an exam or a profile. If both ids are set, the exam
                // branch wins; if neither is set, the entry is skipped.
                if (model.listDevolutions.listTestDevolution.Count() > 0)
                {
                    foreach (var devolution in model.listDevolutions.listTestDevolution)
                    {
                        List<WorkOrderDiscount> v_work_order_discount = new List<WorkOrderDiscount>();
                        if (devolution.id_work_order_exam.HasValue)
                        {
                            var v_work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == devolution.id_work_order_exam).FirstOrDefaultAsync();
                            // Discounts are loaded before cancelling so they can be deleted after
                            // the devolution row is saved.
                            v_work_order_discount = await _context.WorkOrderDiscount.Where(x => x.id_work_order_exam == devolution.id_work_order_exam).ToListAsync();

                            if (v_work_order_exam != null)
                            {
                                // Each SaveChangesAsync commits on its own. If a later step
                                // throws, earlier cancellations, logs and devolutions remain
                                // stored.
                                v_work_order_exam.is_canceled = true;
                                await _context.SaveChangesAsync();
                                await _examService.UpdateLogs((int)EnumStatusExams.cancelado, v_work_order_exam.id_work_order_exam, v_work_order_exam.id_work_order, model.id_user, v_work_order_exam.id_exam, "N/A", null, 0, 0);

                                if (v_work_order_exam.is_canceled == true)
                                {
                                    // The devolution always refunds 100 percent, with fixed pay
                                    // method and status ids. Amount, IVA and discount come from
                                    // the request entry.
                                    var add = new WorkOrderDevolutions
                                    {
                                        id_work_order = model.listDevolutions.id_work_order,
                                        id_work_order_exam = devolution.id_work_order_exam,
                                        id_return_reason = (int)model.listDevolutions.id_return_reason,
                                        id_pay_method = 1,
                                        amount = devolution.amount,
                                        id_status_work_order = 11,
                                        percentage_return = 100,
                                        id_user_autorized = model.id_user,
                                        iva = (double)devolution.iva,
                                        discount_amount = devolution.discount,
                                        id_branch = model.id_branch
                                    };

                                    _context.WorkOrderDevolution.Add(add);
                                    await _context.SaveChangesAsync();
                                    if (v_work_order_discount.Count() > 0)
                                    {
                                        _context.WorkOrderDiscount.RemoveRange(v_work_order_discount);
                                        await _context.SaveChangesAsync();
                                    }

                                }
                            }

                        }
                        else if (devolution.id_work_order_profile.HasValue)
                        {
                            // All exams of the profile are loaded up front, so each one can be
                            // logged and then flagged cancelled.
                            var v_work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_profile == devolution.id_work_order_profile).ToListAsync();
                            var v_work_order_profile = await _context.WorkOrderProfile.Where(x => x.id_work_order_profile == devolution.id_work_order_profile).FirstOrDefaultAsync();
                            v_work_order_discount = await _context.WorkOrderDiscount.Where(x => x.id_work_order_profile == devolution.id_work_order_profile).ToListAsync();

                            if (v_work_order_profile != null)
                            {
                                v_work_order_profile.is_canceled = true;
                                await _context.SaveChangesAsync();
                                foreach (var exam in v_work_order_exam)
                                {
                                    // The log call passes the profile's id_profile in the position
                                    // where the exam branch passes id_exam.
                                    await _examService.UpdateLogs((int)EnumStatusExams.cancelado, exam.id_work_order_exam, exam.id_work_order, model.id_user, v_work_order_profile.id_profile, "N/A", null, 0, 0);
                                }

                                if (v_work_order_profile.is_canceled == true)
                                {
                                    var add = new WorkOrderDevolutions
                                    {
                                        id_work_order = model.listDevolutions.id_work_order,
                                        id_work_order_profile = devolution.id_work_order_profile,
                                        id_return_reason = (int)model.listDevolutions.id_return_reason,
                                        id_pay_method = 1,
                                        amount = devolution.amount,
                                        id_status_work_order = 11,
                                        percentage_return = 100,
                                        id_user_autorized = model.id_user,
                                        discount_amount = devolution.discount,
                                        iva = (double)devolution.iva,
                                        id_branch = model.id_branch
                                    };

                                    _context.WorkOrderDevolution.Add(add);
                                    await _context.SaveChangesAsync();
                                    // Exams are flagged cancelled only after the profile's
                                    // devolution row is saved, with one save per exam.
                                    foreach (var exam in v_work_order_exam)
                                    {
                                        exam.is_canceled = true;
                                        await _context.SaveChangesAsync();
                                    }
                                    if (v_work_order_discount.Count() > 0)
                                    {
                                        _context.WorkOrderDiscount.RemoveRange(v_work_order_discount);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                            }


                        }

                    }
                }

                // Stays 0 unless a payment named "CREDITO" is in the list; with several, the last
                // one's work order id is used.
                int id_work_order = 0;
                if (model.listPayments.Count > 0)
                {
                    foreach (var _payment in model.listPayments)
                    {
                        if (_payment.name == "CREDITO")
                        {
                            id_work_order = _payment.id_work_order;
                        }
                        // Each payment is matched by id_work_order_pay. is_edited takes precedence
                        // over deleted, and ids with no stored row are ignored.
                        var v_payment = await _context.WorkOrderPayments.Where(x => x.id_work_order_pay == _payment.id_work_order_pay).FirstOrDefaultAsync();
                        if (v_payment != null)
                        {
                            if (_payment.is_edited)
                            {
                                v_payment.amount = _payment.amount;
                                await _context.SaveChangesAsync();
                            }
                            else if (_payment.deleted)
                            {
                                _context.WorkOrderPayments.Remove(v_payment);
                                await _context.SaveChangesAsync();
                            }

                        }
                    }
                }

                // Reloads the remaining payments with their PayMethod so the credit check sees the
                // edits above. When id_work_order is still 0, the lookup below finds no work order
                // unless one has that id, and nothing is marked paid.
                var v_payments = await _context.WorkOrderPayments.Where(x => x.id_work_order == id_work_order).Include(x => x.PayMethod).ToListAsync();
                if (v_payments.FindAll(x => x.PayMethod.name == "CREDITO").Count == 0)
                {
                    var v_work = await _context.WorkOrder.Where(x => x.id_work_order == id_work_order).FirstOrDefaultAsync();
                    if (v_work != null)
                    {
                        v_work.paid = true;
                        await _context.SaveChangesAsync();
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }

        }

        /// <summary>
        /// Produces the sticker and ticket files, then queues them as two pending printer tasks
        /// (printed_at null) for the printer point. Stickers are stored as non-document, and the
        /// ticket as a document with ".pdf" appended to its returned name.
        /// </summary>
        public async Task print_ticket_update(int id_WorkOrder,int id_printer_point)
        {
            //Se realiza el pdf de los stickers.
            string nameStickers = await _printTicketService.printStickersWOUpdate(id_WorkOrder);
            //Se realiza el pdf del ticket.
            string nameTicket = await _printTicketService.makeTicket(id_WorkOrder);
            var printerTask = new PrinterTask {
                id_printer_point = id_printer_point,
                printed_at = null,
                filename = nameStickers,
                is_document = false
            };
            _context.PrinterTasks.Add(printerTask);
            await _context.SaveChangesAsync();
            var printerTask2 = new PrinterTask {
                id_printer_point = id_printer_point,
                printed_at = null,
                filename = nameTicket + ".pdf",
                is_document = true
            };
            _context.PrinterTasks.Add(printerTask2);
            await _context.SaveChangesAsync();
            // The notification runs only after both tasks are saved and is best effort. Exceptions
            // go to the console and are swallowed, so the tasks stay queued. GetAsync does not
            // throw on an error status, and the response is not checked.
            try
            {
                var http_response_message = new HttpClient();
                var res = await http_response_message.GetAsync($"{_config["Server:PrinterAPI"]}/remote/Notification/PrintAlert/{id_printer_point}");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
    }
}
