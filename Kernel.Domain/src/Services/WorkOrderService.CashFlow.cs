/*
 * Reads cash-flow, credit and pending-order data for WorkOrderService through the shared _context
 * and shapes the rows into view models. Each method builds its result on its own. Several load a
 * parent list first and then run one more query per row to fetch that row's payments. Date
 * arguments arrive as strings and go through DateTime.Parse, so their format follows the current
 * culture. GetListPending is the only method that counts and pages through the supplied pagination
 * utility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Entities.Configuration;
using Kernel.Data;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        /// <summary>
        /// Builds one ListGlobal row per cash flow in the date range, filling payment amount and
        /// method name from related tables with two extra queries per flow.
        /// </summary>
        public async Task<List<ListGlobal>> ListGlobalCash(string date1, string date2)
        {
            List<ListGlobal> listGlobal = new List<ListGlobal>();

            // The range compares only the Date part of created_at, so both ends are whole days
            // included. Giving the same day as date1 and date2 returns every flow created at any
            // time that day. Flows marked is_global are excluded.
            var list_global_cash = await _context.CashFlow.Include(x => x.Branch)
                                                          .Include(x => x.User)
                                                          .Where(x => x.created_at.Date >= DateTime.Parse(date1).Date && x.created_at.Date <= DateTime.Parse(date2).Date)
                                                          .Where(x => x.is_global != true)
                                                          .ToListAsync();

            foreach (var item in list_global_cash)
            {
                // Only one payment per cash flow is read. The query has no ordering, so when a
                // flow has several payments it does not fix which one is taken.
                CashFlowPayments deteail = (await _context.CashFlowPayments.Where(a => a.id_cash_flow == item.id_cash_flow).FirstOrDefaultAsync());
                PayMethod PayMethodList = (await _context.PayMethod.Where(a => a.id_pay_method == deteail.id_pay_method).FirstOrDefaultAsync());

                // The capture user's name is joined as name, maternal surname, paternal surname,
                // which is a different order from the other name fields built in this file.
                ListGlobal Lista = new ListGlobal
                {
                    id_cash_flow = item.id_cash_flow,
                    id_branch = item.id_branch,
                    branch = item.Branch.name,
                    userCapture = item.User.name + " " + item.User.maternal_surname + " " + item.User.paternal_surname,
                    pay_method = PayMethodList.name,
                    comments = item.comments,
                    amount = deteail.amount,
                    captureAmount = deteail.capture_amount,
                    fechCashFlow = item.created_at.ToString()
                };
                listGlobal.Add(Lista);
            }

            return listGlobal;
        }

        /// <summary>
        /// Collects every GlobalCashFlow row captured by the given user into a ListGlobalSearch
        /// wrapper.
        /// </summary>
        public async Task<ListGlobalSearch> DetailCashFlowGlobal(int id_user)
        {
            ListGlobalSearch detal_nim_tracking = new ListGlobalSearch();
            List<ListHistoricGlobal> listN = new List<ListHistoricGlobal>();
            var historic = await _context.GlobalCashFlow.Where(x => x.id_user_capture == id_user).ToListAsync();

            foreach (var n in historic)
            {
                listN.Add(new ListHistoricGlobal
                {
                    id_user_capture = n.id_user_capture,
                    total_amount = n.total_amount,
                    amount_deposit = n.amount_deposit,
                    fech = n.created_at.ToString(),
                    id_cash_flow = n.id_cash_flow,
                });

                // The list is assigned inside the loop. With no matching rows it is never
                // assigned, and ListHistoricGlobal keeps the wrapper's default value.
                detal_nim_tracking.ListHistoricGlobal = listN;
            }

            return detal_nim_tracking;
        }

        /// <summary>
        /// model.type selects the query: "all" returns the user's whole non-global history,
        /// "filter" limits it by date, and any other value returns an empty list.
        /// </summary>
        public async Task<List<ListHistoricGlobal>> DetailCash(int id_user, GetListHistoric model)
        {
            List<ListHistoricGlobal> historic_cash = new List<ListHistoricGlobal>();

            if (model.type == "all")
            {
                var list_user_historic = await _context.CashFlow.Where(x => x.id_user == id_user).Where(x => x.is_global != true).OrderByDescending(x => x.created_at).ToListAsync();

                foreach (var item in list_user_historic)
                {
                    // Emits one entry per payment of the flow. The date and capture user come from
                    // the parent cash flow, and the amounts come from the payment.
                    var cash_capture_all = await (_context.CashFlowPayments.Where(a => a.id_cash_flow == item.id_cash_flow).Select(x => new ListHistoricGlobal
                    { total_amount = x.amount, amount_deposit = x.capture_amount, id_user_capture = item.id_user, fech = item.created_at.ToString(), id_cash_flow = x.id_cash_flow })).ToListAsync();
                    historic_cash.AddRange(cash_capture_all);
                }
            }
            else if (model.type == "filter")
            {
                // date_init keeps any time of day present in the string, while the end date is cut
                // to midnight.
                DateTime date_init = DateTime.Parse(model.date_init);
                DateTime date_end = DateTime.Parse(model.date_end).Date;
                // Moves the end to the last tick of its day, so a date_end of day D includes
                // everything created on D. Unlike the "all" branch, this query has no ordering.
                DateTime end = date_end.AddDays(1).AddTicks(-1);

                var list_user_historic = await (_context.CashFlow.Where(x => x.id_user == id_user).Where(x => x.is_global != true).Where(x => x.created_at >= date_init && x.created_at <= end)).ToListAsync();
                foreach (var items in list_user_historic)
                {
                    var cash_capture_all = await (_context.CashFlowPayments.Where(a => a.id_cash_flow == items.id_cash_flow).Select(x => new ListHistoricGlobal
                    { total_amount = x.amount, amount_deposit = x.capture_amount, id_user_capture = items.id_user, fech = items.created_at.ToString(), id_cash_flow = x.id_cash_flow })).ToListAsync();
                    historic_cash.AddRange(cash_capture_all);
                }
            }

            return historic_cash;
        }

        /// <summary>
        /// Lists payments of unpaid work orders in the branch, newest order first, that use pay
        /// method id 10 and whose order is not cancelled.
        /// </summary>
        public async Task<List<ListPendingCredit>> DetailCredit(int id_branch)
        {
            List<ListPendingCredit> listPending = new List<ListPendingCredit>();
            var workOrder = await _context.WorkOrder.Where(x => x.id_branch == id_branch).Where(x => x.paid == false).OrderByDescending(x => x.created_at).ToListAsync();
            // ToListAsync returns a list even when nothing matches, so an empty branch falls
            // through to an empty result.
            if (workOrder != null)
            {
                foreach (var item in workOrder)
                {
                    var workOrdenPayment = await (_context.WorkOrderPayments.Include(x => x.WorkOrder).ThenInclude(x => x.patient)
                                                                    .Where(x => x.id_work_order == item.id_work_order)
                                                                    .Where(x => x.id_pay_method == 10)
                                                                    .Where(x => x.WorkOrder.id_estatus_order != (int)EnumStatusWorkOrder.cancelado)
                                                                    .ToListAsync());

                    foreach (var payment in workOrdenPayment)
                    {
                        // The patient field holds the patient's gender id as text, and
                        // name_patient holds the full name.
                        ListPendingCredit workOrderL = new ListPendingCredit
                        {
                            amount_deposit = payment.amount,
                            fech = payment.created_at.ToString(),
                            patient = payment.WorkOrder.patient.id_gender.ToString(),
                            name_patient = payment.WorkOrder.patient.name + " " + payment.WorkOrder.patient.paternal_surname + " " + payment.WorkOrder.patient.maternal_surname,
                            nim = payment.WorkOrder.nim
                        };
                        listPending.Add(workOrderL);
                    }
                }
            }
            return listPending;
        }

        /// <summary>
        /// Projects users with an id_dalvetix_users value into id and full name, in the order name,
        /// paternal surname, maternal surname.
        /// </summary>
        public async Task<List<UsersViewModel>> ListUser() 
        {
            try 
            {    
                // Only users that have an id_dalvetix_users value are listed.
                var user = await _context.Users.Where(b => b.id_dalvetix_users != null).Select(b => new UsersViewModel
                {
                    id_user = b.id_user,
                    name = b.name + " " + b.paternal_surname + " " + b.maternal_surname
                }).ToListAsync();

                return user;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists work orders that received a status-10 log today but were created on an earlier
        /// day, optionally restricted to one branch and paged.
        /// </summary>
        public async Task<PageResult<ListPendingWorkOrder>> GetListPending(IPaginationUtility pagination, int? id_branch = null)
        {
            PageResult<ListPendingWorkOrder> data_pending = new PageResult<ListPendingWorkOrder>();


            // Formatting today as yyyy-MM-dd and parsing it back gives midnight of today, which is
            // compared with the Date part of each timestamp.
            var hoy = DateTime.Now.ToString("yyyy-MM-dd");

            var _listPending = ((_context.Work_Order_Logs.Include(x => x.WorkOrder)
                                                        .ThenInclude(x => x.patient)
                                                        .OrderByDescending(x => x.created_at))
                                                        .Where(x => x.id_estatus == 10 && x.created_at.Date == DateTime.Parse(hoy))
                                                        .Where(x => x.WorkOrder.created_at.Date != DateTime.Parse(hoy))).AsQueryable();

            if (id_branch.HasValue)
            {
                // When id_branch is null, orders from every branch are kept.
                _listPending = _listPending.Where(x => x.WorkOrder.id_branch == id_branch);
            }

            // The count is taken before paging, so total_records and the page math reflect all
            // matches rather than the current page.
            int _records_count = await _listPending.CountAsync();

            if (pagination.EnablePagination)
            {
                // Skip and Take are added to the query only when pagination is enabled.
                _listPending = _listPending.Skip(pagination.Skip())
                .Take(pagination.Take());
            }

            // A maternal surname stored as null or as the literal text "NULL" becomes empty. A
            // gender id of 1 maps to 1 and any other value maps to 2. The date is shown as
            // dd/MM/yyyy followed by a 12-hour time.
            var results = await _listPending.OrderByDescending(x => x.created_at)
                                            .Select(_pending => new ListPendingWorkOrder
                                            {
                                                nim = _pending.WorkOrder.nim,
                                                id_work_order = _pending.id_work_order,
                                                name_patient = _pending.WorkOrder.patient.name + " " + _pending.WorkOrder.patient.paternal_surname + " " + (_pending.WorkOrder.patient.maternal_surname == "NULL" || _pending.WorkOrder.patient.maternal_surname == null ? "" : _pending.WorkOrder.patient.maternal_surname),
                                                id_patient = _pending.WorkOrder.patient.id_patient,
                                                id_estatus_order = _pending.WorkOrder.id_estatus_order,
                                                gender = _pending.WorkOrder.patient.id_gender == 1 ? 1 : 2,
                                                is_parcial = _pending.WorkOrder.results_partial,
                                                fechAndDate = _pending.WorkOrder.created_at.Date.ToString("dd/MM/yyyy") + " " + _pending.WorkOrder.created_at.ToString("hh:mm tt"),
                                                paid = _pending.WorkOrder.paid,
                                                id_company = _pending.WorkOrder.id_company,
                                                name_company = _pending.WorkOrder.company.name,
                                                id_user = _pending.WorkOrder.id_user,
                                            })
                                            .ToListAsync();

            // Without pagination, next_page and prev_page are null and total_pages is 1, while
            // result_count equals total_records.
            data_pending = new PageResult<ListPendingWorkOrder>
            {
                result_count = results.Count(),
                results = results,
                next_page = pagination.EnablePagination ? pagination.NextPage(_records_count) : null,
                prev_page = pagination.EnablePagination ? pagination.PrevPage() : null,
                total_pages = pagination.EnablePagination ? pagination.TotalPage(_records_count) : 1,
                total_records = _records_count
            };

            return data_pending;
        }

    }
}
