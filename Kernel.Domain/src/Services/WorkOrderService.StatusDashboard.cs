/*
 * Cancels a work-order exam while keeping a JSON history of its status changes, and totals a
 * branch's cashier movements and sales since its latest cut date. It also builds order dashboards
 * for a commercial line or for one user and nim, changes an order's status with a matching log
 * row, and lists BI report entries. Every method reads and writes through the shared _context.
 * Several methods call SaveChanges more than once in a single call, so each call writes the
 * changes made up to that point. A later step that throws does not undo rows already saved.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.ExamsLogs;
using Kernel.Domain.DTO.Configuration.WorkOrder;

using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using QRCoder;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        /// <summary>
        /// Appends a status entry to one exam's JSON history and marks the exam canceled with the
        /// resulting status. There are three paths: the log row exists with null logs, the log row
        /// has a history, or no log row exists and one is inserted. A nonzero id_perfil also
        /// cancels the matching work-order profile. A zero id_perfil leaves profiles untouched.
        /// </summary>
        public async Task UpdateLogsCancel(int id_status_exam, int id_work_order_exam,int id_work_order, int id_user, int id_exam, string capture,int id_exam_method,int id_type_analyte, int id_analyte, int id_perfil)
        {
            // id_status_examF is the status finally written to both the history entry and the
            // exam. It starts as the requested status and may be remapped from the existing
            // history.
            int id_status_examF = id_status_exam;
            // FirstOrDefaultAsync yields null when the exam has no log row yet, and that sends
            // control to the insert branch at the bottom.
            var work_order_exam_log = await _context.WorkOrderExamLog.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();
            // work_order_exam is written to in every branch below, after the history has been
            // saved.
            var work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();
            WorkOrderExamLogs examenLog = null;
            var examlogs = new List<ExamLog>();
            if (work_order_exam_log != null)
            {
                if (work_order_exam_log.logs == null)
                {
                    // The history starts with this single entry. created_at is kept as a
                    // "dd/MM/yyyy hh:mm tt" string (12-hour clock, current culture) rather than as
                    // a DateTime.
                    var log = new ExamLog
                    {
                        created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                        id_estatus = id_status_examF,
                        id_user = id_user,
                        id_exam = id_exam,
                        capture = capture,
                        id_exam_method = id_exam_method,
                        id_type_analyte = id_type_analyte,
                        id_analyte = 0
                    };
                    examlogs.Add(log);
                    // The whole history is serialized with Newtonsoft.Json into one string, so
                    // every update rewrites the full list.
                    var logs = Newtonsoft.Json.JsonConvert.SerializeObject(examlogs);
                    // examenLog is never added to the context here. Only its logs string is copied
                    // onto the tracked row already loaded.
                    examenLog = new WorkOrderExamLogs
                    {
                        id_work_order = id_work_order,
                        id_work_order_exam = id_work_order_exam,
                        logs = logs

                    };
                    // The history row is updated and saved before the exam is flagged canceled.
                    work_order_exam_log.logs = examenLog.logs;
                    _context.SaveChanges();
                    work_order_exam.is_canceled = true;
                    work_order_exam.id_estatus_exam = id_status_examF;
                    _context.SaveChanges();

                    // The profile lookup matches both id_profile and the exam's own
                    // id_work_order_profile, so only the profile row this exam belongs to is
                    // canceled.
                    if (id_perfil != 0)
                    {
                        var workOrderProfiles = await _context.WorkOrderProfile.Where(x => x.id_profile == id_perfil).Where(x => x.id_work_order_profile == work_order_exam.id_work_order_profile).FirstOrDefaultAsync();
                        workOrderProfiles.is_canceled = true;
                        _context.SaveChanges();
                    }


                }
                else
                {
                    // The existing history is deserialized so it can be checked and then
                    // re-serialized with the new entry appended.
                    examlogs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ExamLog>>(work_order_exam_log.logs);
                    foreach (var item in examlogs)
                    {
                        // The status is reset on every pass, so the remap that survives comes only
                        // from the last history entry. For example, a history of [13, 5] with a
                        // requested status of 4 maps to 15 on the first pass, then back to 4 on
                        // the second.
                        id_status_examF = id_status_exam;
                        // With a requested status of 20, any earlier entry with status 7, 8, 9,
                        // 10, 13 or 15 throws before anything is saved. In that case the history,
                        // the exam and the profile stay unchanged.
                        if (id_status_examF == 20)
                        {
                            if (item.id_estatus == 7 || item.id_estatus == 8 || item.id_estatus == 9 || item.id_estatus == 10 || item.id_estatus == 13 || item.id_estatus == 15)
                            {
                                throw new KernelNotFoundException("Verifica que los examenes no tengan un resultado.");
                            }
                        }
                        else
                        {
                            // For other requested statuses, a last entry of 13 turns the written
                            // status into 15, and a last entry of 8 or 7 turns it into 9. Any
                            // other last entry keeps the requested status.
                            if (item.id_estatus == 13)
                            {
                                id_status_examF = 15;
                            }
                            else if (item.id_estatus == 8)
                            {
                                id_status_examF = 9;
                            }
                            else if (item.id_estatus == 7)
                            {
                                id_status_examF = 9;
                            }
                        }
                    }

                    // The appended entry carries the possibly remapped status, so the history's
                    // newest entry and the exam's id_estatus_exam agree.
                    var log = new ExamLog
                    {
                        created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                        id_estatus = id_status_examF,
                        id_user = id_user,
                        id_exam = id_exam,
                        capture = capture,
                        id_exam_method = id_exam_method,
                        id_type_analyte = id_type_analyte
                    };
                    examlogs.Add(log);
                    var logss = Newtonsoft.Json.JsonConvert.SerializeObject(examlogs);
                    // The ids are rewritten on the existing row, and logs is replaced by the full
                    // serialized list including the new entry.
                    work_order_exam_log.id_work_order = id_work_order;
                    work_order_exam_log.id_work_order_exam = id_work_order_exam;
                    work_order_exam_log.logs = logss;
                    await _context.SaveChangesAsync();
                    // The exam takes the remapped status, not necessarily id_status_exam as passed
                    // in.
                    work_order_exam.id_estatus_exam = id_status_examF;
                    work_order_exam.is_canceled = true;
                    _context.SaveChanges();
                    if (id_perfil != 0)
                    {
                        var workOrderProfiles = await _context.WorkOrderProfile.Where(x => x.id_profile == id_perfil).Where(x => x.id_work_order_profile == work_order_exam.id_work_order_profile).FirstOrDefaultAsync();
                        workOrderProfiles.is_canceled = true;
                        _context.SaveChanges();
                    }
                }

            }
            else
            {
                // With no log row, there is no history to check. The requested status is written
                // unchanged in a new single-entry history.
                var log = new ExamLog
                {
                    created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                    id_estatus = id_status_examF,
                    id_user = id_user,
                    id_exam = id_exam,
                    capture = capture,
                    id_exam_method = id_exam_method,
                    id_type_analyte = id_type_analyte
                };

                examlogs.Add(log);

                var logs = Newtonsoft.Json.JsonConvert.SerializeObject(examlogs);

                examenLog = new WorkOrderExamLogs
                {
                    id_work_order = id_work_order,
                    id_work_order_exam = id_work_order_exam,
                    logs = logs

                };
                // Adding the row and saving inserts it. Later calls for the same exam find it and
                // take the history branch.
                _context.WorkOrderExamLog.Add(examenLog);
                _context.SaveChanges();
                work_order_exam.is_canceled = true;
                work_order_exam.id_estatus_exam = id_status_examF;
                _context.SaveChanges();
                if (id_perfil != 0)
                {
                    var workOrderProfiles = await _context.WorkOrderProfile.Where(x => x.id_profile == id_perfil).Where(x => x.id_work_order_profile == work_order_exam.id_work_order_profile).FirstOrDefaultAsync();
                    workOrderProfiles.is_canceled = true;
                    _context.SaveChanges();
                }

            }
        }


        /// <summary>
        /// Totals a branch's cashier movements and sales from the start of its latest cut up to
        /// now, and returns them in a WorkOrderCut. id_user does not enter any query here.
        /// </summary>
        public async Task<WorkOrderCut> DetailAmount(int id_user, int id_branch)
        {
            var now = DateTime.Now;
            WorkOrderCut workOrderCut = new WorkOrderCut();
            // The latest cut is the one with the highest id_date_cut, not the one with the latest
            // date.
            var datecut = await _context.DateCut.Where(a => a.id_branch == id_branch).OrderByDescending(a=>a.id_date_cut).FirstOrDefaultAsync();
            // With no cut on record, the start is the moment of the call. Then only movements and
            // sales registered at or after that moment are counted.
            DateTime resultDate = now;

            if (datecut != null)
            {
                resultDate = Convert.ToDateTime(datecut.initial_date);
            }
            // The bound is inclusive, so a movement registered exactly at the cut's initial date
            // is counted.
            List<IncomeCashier> incomeCashiers = await _context.IncomeCashier.Where(ic => ic.id_branch == id_branch && ic.registration_date >=resultDate).ToListAsync();
            decimal sumCash = 0, sumSales = 0, sumCardTransfer = 0, sumExpenses = 0, sumOther = 0;
            // ToListAsync gives an empty list rather than null when nothing matches. An empty list
            // leaves every sum at zero.
            if (incomeCashiers != default && incomeCashiers.Count >= 1)
            {
                foreach (var incomeCashier in incomeCashiers)
                {
                    // Movements are classified in order: payment 1 with operation true is cash;
                    // payment 2 with operation true is card or transfer; any operation false is an
                    // expense; every other operation true goes to sumOther.
                    if (incomeCashier.id_payment == 1 && incomeCashier.operation == true)
                    {
                        sumCash = sumCash + (decimal)incomeCashier.cash;
                    }
                    else if (incomeCashier.id_payment == 2 && incomeCashier.operation == true)
                    {
                        sumCardTransfer = sumCardTransfer + (decimal)incomeCashier.cash;
                    }
                    else if (incomeCashier.operation == false)
                    {
                        sumExpenses = sumExpenses + (decimal)incomeCashier.cash;
                    }
                    else
                    {
                        sumOther = sumOther + (decimal)incomeCashier.cash;
                    }
                }
            }
            // Sales use the same start date but are filtered on created_at, and they feed only
            // sales_amount.
            var sales = await _context.SalesAmount.Where(sa => sa.id_branch == id_branch && sa.created_at >= resultDate).ToListAsync();
            if (sales != default && sales.Count >= 1)
            {
                foreach (var sale in sales)
                {
                    sumSales = sumSales + (decimal)sale.amount;
                }
            }
            // total = sumOther + sumCash + sumCardTransfer - sumExpenses. Sales (sumSales) are
            // reported separately and never enter the total. For example, cash 500, card 300,
            // other 50 and expenses 120 give a total of 730.
            decimal total = (decimal.Subtract((decimal.Add((decimal.Add(sumOther, sumCash)), sumCardTransfer)), sumExpenses));
            // Each figure is round-tripped through ToString and decimal.Parse, both using the
            // current culture, which gives back the same number.
            decimal Totalfinal = decimal.Parse(total.ToString());
            decimal incomeCash = decimal.Parse(sumCash.ToString());
            decimal incomeCardorTransfer = decimal.Parse(sumCardTransfer.ToString());
            decimal expenses = decimal.Parse(sumExpenses.ToString());
            decimal salesAmount = decimal.Parse(sumSales.ToString());
            decimal incomeUtilities = decimal.Parse(sumOther.ToString());

            // income_Utilities receives sumOther, the movements that matched neither cash nor
            // card/transfer nor expense.
            workOrderCut.total = Totalfinal;
            workOrderCut.income_cash = incomeCash;
            workOrderCut.income_card_transfer = incomeCardorTransfer;
            workOrderCut.expenses = expenses;
            workOrderCut.sales_amount = salesAmount;
            workOrderCut.income_Utilities = incomeUtilities;
            
            return workOrderCut;
        }

        /// <summary>
        /// Builds the order dashboard for one commercial line, either by patient nim or by date
        /// range. Orders with id_estatus_order 10 are left out of the counts, unless is_pending 1
        /// asks for the pending ones.
        /// </summary>
        public async Task<WorkOrderDashboard> DetailDashboard(int id_commercial_line, string nim = null, string date_from = null, string date_to = null, int? status_work_order = null, int? id_user = null, int? id_company = null, int? is_pending = null)
        {
            try
            {
                WorkOrderDashboard work_order_dashboard = new WorkOrderDashboard();
                List<WorkOrder> workOrderTotalWorkOrders = new List<WorkOrder>();
                List<WorkOrderDetailPatient> WorkOrderDetailPatient = new List<WorkOrderDetailPatient>();
                List<WorkOrder> workOrderTotalMonth = new List<WorkOrder>();
                var now = DateTime.Now;
                // hoy is today's midnight as a string. The pending filter parses it back and
                // compares only the Date part.
                string hoy = now.ToString("yyyy-MM-dd") + " 00:00:00";
                int countExam = 0, countProfile = 0, countExamMonth = 0, countProfileMonth = 0;
                // The format uses a 24-hour clock. Appending " 00:00" to a date makes the bound
                // midnight of that day.
                string format = "yyyy-MM-dd HH:mm";
                // date_from and date_to must be "yyyy-MM-dd". A null date leaves that side of the
                // range open; a malformed date throws, and that is rethrown below.
                String f_str_from = date_from + " 00:00";
                String f_str_to = date_to + " 00:00";
                // A null date_from becomes DateTime.MinValue, so the lower side of the range is
                // open.
                DateTime dateTime_From = date_from == null ? DateTime.MinValue : DateTime.ParseExact(f_str_from, format, System.Globalization.CultureInfo.InvariantCulture);
                // The upper bound is the last moment of date_to, so the whole end day is included.
                DateTime dateTime_To = date_to == null ? DateTime.MaxValue : DateTime.ParseExact(f_str_to, format, System.Globalization.CultureInfo.InvariantCulture).AddDays(1).AddTicks(-1);
                // The status, user, company and pending filters narrow the orders counted and
                // listed. Pending means an order of an earlier day that took status 10 today.
                var orders = _context.WorkOrder.AsQueryable();
                // These filters narrow the orders query used for the counted list and both detail
                // lists. They do not reach the month query further down, which starts again from
                // _context.WorkOrder.
                if (status_work_order != null)
                    orders = orders.Where(x => x.id_estatus_order == status_work_order);
                if (id_user != null)
                    orders = orders.Where(x => x.id_user == id_user);
                if (id_company != null)
                    orders = orders.Where(x => x.id_company == id_company);
                if (is_pending == 1)
                    orders = orders.Where(x => x.created_at.Date != DateTime.Parse(hoy).Date && _context.Work_Order_Logs.Any(l => l.id_work_order == x.id_work_order && l.id_estatus == 10 && l.created_at.Date == DateTime.Parse(hoy).Date));
                // Without a nim the list is bounded by the date range. With a nim the date range
                // is ignored and every order of that nim in the commercial line is taken.
                if(nim == null)
                {
                    // Status-10 orders are dropped here unless is_pending is 1. In that case the
                    // pending filter above has already kept only status-10 orders from earlier
                    // days.
                    workOrderTotalWorkOrders = await orders.OrderByDescending(x => x.created_at).Include(x => x.WorkOrderExams).Include(x => x.WorkOrderProfiles).Where(x => x.branch.id_commercial_line == id_commercial_line).Where(x => x.created_at >= dateTime_From && x.created_at <= dateTime_To).Where(x => is_pending == 1 || x.id_estatus_order != 10).ToListAsync();
                    foreach (var item in workOrderTotalWorkOrders)
                    {
                        // Profiles count only for orders with no exams. For example, an order with
                        // 2 exams and 1 profile adds 2, and one with 0 exams and 3 profiles adds
                        // 3, giving total_ExamAndPerfil 5.
                        if (item.WorkOrderExams.Count > 0)
                        {
                            countExam = countExam + item.WorkOrderExams.Count;
                        }
                        else if (item.WorkOrderProfiles.Count > 0)
                        {
                            countProfile = countProfile + item.WorkOrderProfiles.Count;
                        }
                    }

                    work_order_dashboard.total_Work_Orders = workOrderTotalWorkOrders.Count;
                    work_order_dashboard.total_ExamAndPerfil = countProfile + countExam;
                }
                else
                {
                    // Same counting as above, keyed on nim and without date bounds.
                    workOrderTotalWorkOrders = await orders.OrderByDescending(x => x.created_at).Include(x => x.WorkOrderExams).Include(x => x.WorkOrderProfiles).Where(x => x.branch.id_commercial_line == id_commercial_line).Where(x => x.nim == nim).Where(x => is_pending == 1 || x.id_estatus_order != 10).ToListAsync();
                    foreach (var item in workOrderTotalWorkOrders)
                    {
                        if (item.WorkOrderExams.Count > 0)
                        {
                            countExam = countExam + item.WorkOrderExams.Count;
                        }
                        else if (item.WorkOrderProfiles.Count > 0)
                        {
                            countProfile = countProfile + item.WorkOrderProfiles.Count;
                        }
                    }

                    work_order_dashboard.total_Work_Orders = workOrderTotalWorkOrders.Count;
                    work_order_dashboard.total_ExamAndPerfil = countProfile + countExam;
                }
                // total_Patient is the number of listed orders with no company, counted in memory
                // from the list just loaded.
                work_order_dashboard.total_Patient = workOrderTotalWorkOrders.Count(x => x.id_company == null);

               
               if(nim != null)
                {
                    // Here the projection runs inside the query. The status-10 check is then
                    // applied to the projected id_estatus_order.
                    WorkOrderDetailPatient = await orders.OrderByDescending(a => a.created_at).Include(a => a.patient).Include(a => a.branch).Include(a => a.IncomeType)
                .Where(a => a.branch.id_commercial_line == id_commercial_line)
                .Where(a => a.nim == nim)
                .Select(x => new WorkOrderDetailPatient
                {
                    nim = x.nim == "" ? null : x.nim,
                    name_patient = x.patient.name + ' ' + x.patient.paternal_surname + ' ' + x.patient.maternal_surname,
                    name_branch = x.branch.name,
                    admision_date = x.created_at.Date.ToString("dd/MM/yyyy"),
                    membership = x.patient.membership == "" ? null : x.patient.membership,
                    id_work_order = x.id_work_order,
                    fech = x.created_at.ToString("hh:mm tt"),
                    id_estatus_order = x.id_estatus_order,
                    is_parcial = x.results_partial,
                    is_urgent = x.IncomeType.is_urgent
                }).Where(x => is_pending == 1 || x.id_estatus_order != 10).ToListAsync();
                }
               else
                {
                // This query has no status-10 filter. It is loaded first and then projected in
                // memory, so the "hh:mm tt" formatting runs in .NET with the current culture.
                var workOrderDetail = await orders.OrderByDescending(a => a.created_at).Include(a => a.patient).Include(a => a.branch).Include(a => a.IncomeType)
                .Where(a => a.branch.id_commercial_line == id_commercial_line)
                .Where(a => a.created_at >= dateTime_From)
                .Where(a => a.created_at <= dateTime_To).ToListAsync();

                // The projected rows keep the descending created_at order of the loaded list.
                // name_patient joins the three name parts with single spaces.
                WorkOrderDetailPatient = workOrderDetail.Select(x => new WorkOrderDetailPatient
                {
                    nim = x.nim == "" ? null : x.nim,
                    name_patient = x.patient.name + ' ' + x.patient.paternal_surname + ' ' + x.patient.maternal_surname,
                    name_branch = x.branch.name,
                    admision_date = x.created_at.Date.ToString("dd/MM/yyyy"),
                    membership = x.patient.membership == "" ? null : x.patient.membership,
                    id_work_order = x.id_work_order,
                    fech = x.created_at.ToString("hh:mm tt"),
                    id_estatus_order = x.id_estatus_order,
                    is_parcial = x.results_partial,
                    is_urgent = x.IncomeType.is_urgent
                }).Where(x => is_pending == 1 || x.id_estatus_order != 10).ToList();
                }
                

                // The detail list replaces whatever the dashboard held, even when it is empty.
                work_order_dashboard.WorkOrderDetailPatient = WorkOrderDetailPatient;


                // The month query ignores the status, user, company, pending and nim arguments. It
                // keeps only the commercial line, the date range and orders whose status is not
                // 10, so with no dates it spans all such orders of the line.
                workOrderTotalMonth = await _context.WorkOrder.OrderByDescending(x => x.created_at).Include(x => x.WorkOrderExams).Include(x => x.WorkOrderProfiles).Where(x => x.branch.id_commercial_line == id_commercial_line).Where(x => x.created_at >= dateTime_From && x.created_at <= dateTime_To).Where(x => x.id_estatus_order != 10).ToListAsync();
                foreach (var item in workOrderTotalMonth)
                {
                    if (item.WorkOrderExams.Count > 0)
                    {
                        countExamMonth = countExamMonth + item.WorkOrderExams.Count;
                    }
                    else if (item.WorkOrderProfiles.Count > 0)
                    {
                        countProfileMonth = countProfileMonth + item.WorkOrderProfiles.Count;
                    }
                }
               
                // total_MountEP is the number of orders returned by the month query, not a count
                // of exams or profiles.
                work_order_dashboard.total_MountEP = workOrderTotalMonth.Count;
                return work_order_dashboard;
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed date, reaches the caller as a
                // KernelNotFoundException carrying only the original message.
                throw new KernelNotFoundException(ex.Message);
            }
        }

        /// <summary>
        /// Builds a dashboard from every order of one user with one nim, with no date range or
        /// status filter, so status-10 orders are included. The query at 418 matches the one at
        /// 385, so total_MountEP always equals total_Work_Orders.
        /// </summary>
        public async Task<WorkOrderDashboard> DetailDashboardbyNim(int id_user, string nim)
        {
            WorkOrderDashboard work_order_dashboard = new WorkOrderDashboard();
            List<WorkOrder> workOrderTotalWorkOrders = new List<WorkOrder>();
            List<WorkOrderDetailPatient> WorkOrderDetailPatient = new List<WorkOrderDetailPatient>();
            List<WorkOrder> workOrderTotalMonth = new List<WorkOrder>();
            var now = DateTime.Now;
            string hoy = now.ToString("yyyy-MM-dd") + " 00:00:00";
            int countExam = 0, countProfile = 0, countExamMonth = 0, countProfileMonth = 0;
            // As in DetailDashboard, exams are counted per order and profiles only when the order
            // has none.
            workOrderTotalWorkOrders = await _context.WorkOrder.OrderByDescending(x => x.created_at).Include(x => x.WorkOrderExams).Include(x => x.WorkOrderProfiles).Where(x => x.id_user == id_user).Where(x => x.nim==nim).ToListAsync();
            foreach (var item in workOrderTotalWorkOrders)
            {
                if (item.WorkOrderExams.Count > 0)
                {
                    countExam = countExam + item.WorkOrderExams.Count;
                }
                else if (item.WorkOrderProfiles.Count > 0)
                {
                    countProfile = countProfile + item.WorkOrderProfiles.Count;
                }
            }

            work_order_dashboard.total_Work_Orders = workOrderTotalWorkOrders.Count;
            work_order_dashboard.total_ExamAndPerfil = countProfile + countExam;
            // This detail list sets no is_urgent, and the name parts are joined with string
            // spaces.
            WorkOrderDetailPatient = await _context.WorkOrder.OrderByDescending(a => a.created_at).Include(a => a.patient).Include(a => a.branch).Include(a => a.IncomeType)
            .Where(a => a.id_user == id_user)
            .Where(a => a.nim == nim).Select(x => new WorkOrderDetailPatient
            {
                nim = x.nim == "" ? null : x.nim,
                name_patient = x.patient.name + " " + x.patient.paternal_surname + " " + x.patient.maternal_surname,
                name_branch = x.branch.name,
                admision_date = x.created_at.Date.ToString("dd/MM/yyyy"),
                membership = x.patient.membership == "" ? null : x.patient.membership,
                id_work_order = x.id_work_order,
                fech = x.created_at.ToString("hh:mm tt"),
                id_estatus_order = x.id_estatus_order,
                is_parcial = x.results_partial
            }).ToListAsync();

            work_order_dashboard.WorkOrderDetailPatient = WorkOrderDetailPatient;


            workOrderTotalMonth = await _context.WorkOrder.OrderByDescending(x => x.created_at).Include(x => x.WorkOrderExams).Include(x => x.WorkOrderProfiles).Where(x => x.id_user == id_user).Where(x => x.nim == nim).ToListAsync();
            foreach (var item in workOrderTotalMonth)
            {
                if (item.WorkOrderExams.Count > 0)
                {
                    countExamMonth = countExamMonth + item.WorkOrderExams.Count;
                }
                else if (item.WorkOrderProfiles.Count > 0)
                {
                    countProfileMonth = countProfileMonth + item.WorkOrderProfiles.Count;
                }
            }
            work_order_dashboard.total_MountEP = workOrderTotalMonth.Count;
            return work_order_dashboard;
        }

        /// <summary>
        /// Sets a work order's status and records the change in Work_Order_Logs. The order is read
        /// by id with FirstOrDefaultAsync and is expected to exist.
        /// </summary>
        public async Task UpdateStatusWorkOrder(WorkOrderUpdateStatus model, int id_user)
        {
            WorkOrderLogs logs = null;
            var work_order = await _context.WorkOrder.Where(mm=>mm.id_work_order==model.id_work_order).FirstOrDefaultAsync();
            // When the order is currently in status 6, 7 or 9, the requested status is overridden
            // with 9. For example, a request for 3 on an order in status 7 stores 9.
            if (work_order.id_estatus_order == 6 || work_order.id_estatus_order == 7 || work_order.id_estatus_order == 9)
            {
                // The override is written back into model, so the log row below records 9 as well.
                model.id_estatus_order = 9;
            }
            work_order.id_estatus_order = model.id_estatus_order;
            // The status change is saved first. The log row is then added and saved in a separate
            // call.
            await _context.SaveChangesAsync();

            logs = new WorkOrderLogs
            {
                id_work_order = work_order.id_work_order,
                id_estatus = model.id_estatus_order,
                id_user = id_user
            };
            _context.Work_Order_Logs.Add(logs);
            _context.SaveChanges();
        }


        /// <summary>
        /// Projects every PbiReports row into a Bi item, with no filter and no explicit ordering.
        /// </summary>
        public async Task<List<Bi>> DetailPbi ()
        {
            return await _context.PbiReports.Select(s=> new Bi
            {
                id_pbi_report = s.id_pbi_report,
                report = s.report,
                description = s.description,
                link = s.link
            }).ToListAsync();
        }
    }
}
