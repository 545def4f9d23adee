/*
 * Builds a shift-cut summary for one user at one branch: how many work orders were created, the
 * first and last work order ids, discount and cancellation totals, and the list of payments with
 * their pay method names. The window starts at the latest CashFlow record created today for that
 * user and branch, or at midnight today if there is none, and it ends at the current time. Work
 * orders in the window are loaded with their exams and profiles, and each one then triggers
 * further queries for devolutions, discounts and prices. Payments are collected separately over
 * the same kind of window, skipping canceled orders.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {

        /// <summary>
        /// Only reads from the context and fills a new WorkOrderCut, so nothing is saved. Calling
        /// it twice in a shift gives totals that start from the newest cash flow record.
        /// </summary>
        public async Task<WorkOrderCut> GetWorkOrderCut(
            int id_user,
            int id_branch
        )
        {
            // Convert turns a missing (null) setting into false or 0 instead of throwing.
            var _btoPrice = Convert.ToBoolean(_config["ConfigPrices:iva"]);
            var _doubIva = Convert.ToDouble(_config["ConfigPrices:value"]);
            var _idPaymentCash = Convert.ToInt32(_config["ConfigApp:cash_id_pay_method"]);

            WorkOrderCut _data = new WorkOrderCut();
            List<WorkOrderCash> _dw = new List<WorkOrderCash>();

            // Midnight of today in local server time, kept as text and parsed again wherever it is
            // used as the start of the day.
            string _hoy = $"{DateTime.Now:yyyy-MM-dd} 00:00:00";
            decimal _totalDiscount = 0;
            decimal _totalWorkOrderCancel = 0;
            int _idFirst = 0;
            int _idLast = 0;
            int _countCancell = 0;
            decimal _cancellAndVat = 0;

            // Sorting descending by created_at makes FirstOrDefaultAsync return the most recent
            // cash flow record of today, or null if there is none.
            var cash_flow = await _context.CashFlow.OrderByDescending(x => x.created_at).Where(
                b => b.id_user == id_user &&
                b.id_branch == id_branch &&
                b.created_at >= DateTime.Parse(_hoy) &&
                b.created_at <= DateTime.Now
            ).FirstOrDefaultAsync();

            var _listWorkOrder = new List<WorkOrder>();
            if (cash_flow != null)
            {
                // The start is strict (>), so a work order stamped at the exact instant of the
                // cash flow record is left out.
                _listWorkOrder = await _context.WorkOrder
                .Include(x => x.WorkOrderExams)
                .Include(x => x.WorkOrderProfiles)
                .Where(x =>
                    x.id_user == id_user &&
                    x.id_branch == id_branch &&
                    x.created_at > cash_flow.created_at &&
                    x.created_at <= DateTime.Now)
                .ToListAsync();
            }
            else
            {
                // If there is no cash flow record today, the window covers the whole day from
                // midnight up to now.
                _listWorkOrder = await _context.WorkOrder
                .Include(x => x.WorkOrderExams)
                .Include(x => x.WorkOrderProfiles)
                .Where(x =>
                    x.id_user == id_user &&
                    x.id_branch == id_branch &&
                    x.created_at >= DateTime.Parse(_hoy) &&
                    x.created_at <= DateTime.Now)
                .ToListAsync();
            }

            Kernel.Entities.Configuration.WorkOrder f, l = null;
            // With no work orders, both the first and the last id stay 0.
            if (_listWorkOrder.Count > 0)
            {
                f = _listWorkOrder.OrderBy(x => x.id_work_order).FirstOrDefault();
                l = _listWorkOrder.OrderByDescending(x => x.id_work_order).FirstOrDefault();
                _idFirst = f.id_work_order;
                _idLast = l.id_work_order;
            }

            foreach (var item in _listWorkOrder)
            {
                // A canceled order adds the sum of its devolution amounts to the cancel total and
                // always adds one to the cancel count, even when it has no devolutions.
                if (item.id_estatus_order == (int)Kernel.Entities.Enumerations.Common.EstatusWorkOrder.Cancelado)
                {
                    decimal _canceled = await _context.WorkOrderDevolution.Where(x => x.id_work_order == item.id_work_order).SumAsync(x => x.amount);
                    if (_canceled > 0) _totalWorkOrderCancel += _canceled;
                    _countCancell += 1;
                }

                // The status condition is the same for every row of one item, so for a canceled
                // order this list is always empty. Only devolutions on orders that are still
                // active are counted here.
                var isDevo = await _context.WorkOrderDevolution.Where(x => x.id_work_order == item.id_work_order)
                   .Where(x => item.id_estatus_order != (int)Kernel.Entities.Enumerations.Common.EstatusWorkOrder.Cancelado).Select(x => new ListaDevolution
                   {
                       id_work_order_devolution = x.id_work_order_devolution,
                       id_work_order_exam = x.id_work_order_exam,
                       id_work_order_profile = x.id_work_order_profile,
                       amount = x.amount,
                       iva = (decimal)x.iva,
                       discount_amount = x.discount_amount
                   }).ToListAsync();

                foreach (var list in isDevo)
                {
                    // Each devolution adds its net amount plus VAT. For example, amount 100,
                    // discount 10 and iva 14.4 add 104.4.
                    _cancellAndVat += (list.amount - list.discount_amount) + list.iva;
                }


                // Exams take precedence: the profiles of an order are looked at only when it has
                // no exams.
                if (item.WorkOrderExams.Count > 0)
                {

                    foreach (var exam in item.WorkOrderExams)
                    {
                        if (item.id_estatus_order != (int)Kernel.Entities.Enumerations.Common.EstatusWorkOrder.Cancelado)
                        {
                            // This query runs synchronously once per exam and adds up every
                            // discount linked to that exam.
                            var _dscrt = _context.WorkOrderDiscount.Where(x => x.id_work_order_exam == exam.id_work_order_exam)
                                .Sum(x => x.amount);
                            _totalDiscount += _dscrt;
                        }
                    }

                }
                else if (item.WorkOrderProfiles.Count > 0)
                {
                    foreach (var profile in item.WorkOrderProfiles)
                    {
                        // A profile that is not canceled adds its discounts. A canceled profile
                        // instead adds the price found through id_profile_price to the cancel
                        // total.
                        if (!profile.is_canceled)
                        {
                            var _dscrt = _context.WorkOrderDiscount.Where(a => a.id_work_order_profile == profile.id_work_order_profile)
                                .Sum(a => a.amount);
                            _totalDiscount += _dscrt;
                        }
                        else
                        {
                            // FirstOrDefault gives 0 when no price row matches, and the check on
                            // the next line then adds nothing.
                            decimal _iCancel = _context.Price.Where(c => c.id_price == profile.id_profile_price).Select(o => o.price)
                                .FirstOrDefault();
                            if (_iCancel > 0) _totalWorkOrderCancel += _iCancel;

                        }

                    }
                }

            }
            // The count includes canceled orders, because the list was never filtered by status.
            int _countWordOrder = _listWorkOrder.Count;

            _data.total_discounts = _totalDiscount;
            _data.total_work_orders = _countWordOrder;
            _data.id_work_order_first = _idFirst;
            _data.id_work_order_last = _idLast;
            _data.total_work_order_cancels = _totalWorkOrderCancel;
            _data.cancell = _countCancell;
            _data.cancellAndIva = _cancellAndVat;

            if (cash_flow != null)
            {
                // Here the start is inclusive (>=), unlike the strict start used for work orders.
                // Payments on canceled orders are excluded through the WorkOrder navigation.
                var _wop = await _context.WorkOrderPayments
                    .Include(x => x.WorkOrder)
                .Where(x =>
                        x.WorkOrder.id_estatus_order != (int)Kernel.Entities.Enumerations.Common.EstatusWorkOrder.Cancelado &&
                        x.created_at >= cash_flow.created_at &&
                        x.created_at <= DateTime.Now &&
                        x.id_user == id_user &&
                        x.id_branch == id_branch).ToListAsync();
                foreach (var find in _wop)
                {

                    // The pay method is looked up once per payment. A payment whose method is not
                    // found is dropped from the list.
                    var payMethod = await _context.PayMethod.Where(x => x.id_pay_method == find.id_pay_method).FirstOrDefaultAsync();
                    if (payMethod != null)
                    {
                        // indicador is set to 1 only in this branch, which means a cash flow
                        // record existed for the shift.
                        _dw.Add(new WorkOrderCash
                        {
                            id_pay_method = payMethod.id_pay_method,
                            pay_method = payMethod.name,
                            amout = find.amount,
                            id_work_order = find.id_work_order,
                            fully_paid = find.fully_paid,
                            indicador = 1
                        });
                    }

                }
            }
            else
            {
                var _wop = await _context.WorkOrderPayments
                    .Include(x => x.WorkOrder)
                .Where(x =>
                        x.WorkOrder.id_estatus_order != (int)Kernel.Entities.Enumerations.Common.EstatusWorkOrder.Cancelado &&
                        x.id_user == id_user && x.id_branch == id_branch &&
                        x.created_at >= DateTime.Parse(_hoy) &&
                        x.created_at <= DateTime.Now).ToListAsync();

                foreach (var find in _wop)
                {

                    var payMethod = await _context.PayMethod.Where(x => x.id_pay_method == find.id_pay_method).FirstOrDefaultAsync();
                    if (payMethod != null)
                    {
                        // Same mapping as the cash flow branch, but indicador keeps its default
                        // value.
                        _dw.Add(new WorkOrderCash
                        {
                            id_pay_method = payMethod.id_pay_method,
                            pay_method = payMethod.name,
                            amout = find.amount,
                            id_work_order = find.id_work_order,
                            fully_paid = find.fully_paid,

                        });
                    }

                }

            }

            // There is one entry per payment, not per pay method, so callers have to group the
            // entries themselves if they need totals per method.
            _data.WorkOrderCash = _dw;

            return _data;
        }
    }
}
