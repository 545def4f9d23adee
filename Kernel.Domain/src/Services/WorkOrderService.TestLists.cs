/*
 * Reads a work order's tests and summary counts through the EF Core context `_context`. The two
 * test-list methods each run one query for the order's profiles and one for its exams that have no
 * `id_work_order_profile`. They then copy both results into a new list, exams first. The invoice
 * methods hand their work to helpers with the same arguments, first looking up client dates.
 * `DetailUrgentCriticTest` loads the matching orders, then runs two exam queries per order and
 * adds up the counts.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Data;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {

        /// <summary>
        /// Returns one row per test, with catalog ids: exam rows carry `id_exam` and a null
        /// `id_profile`, and profile rows the reverse. If the order has neither, the result is an
        /// empty list.
        /// </summary>
        public async Task<List<ListTestWorkOrder>> ListTestWorkOrder(int id_work_order) {

            List<ListTestWorkOrder> listTest = new List<ListTestWorkOrder>();

            // PERFILES
            List<ListTestWorkOrder> listProfiles = await _context.WorkOrderProfile.OrderBy(p => p.id_profile).Where(p => p.id_work_order == id_work_order).Include(p => p.profile).Select(p => new ListTestWorkOrder
            {
                id_exam = null,
                id_profile = p.id_profile,
                name_test = p.profile.name,
                code = p.profile.abbreviation,
            }).ToListAsync();

            // EXAMENES
            List<ListTestWorkOrder> listExams = await _context.WorkOrderExam.OrderBy(e => e.exam.name).Where(e => e.id_work_order == id_work_order && e.id_work_order_profile == null).Include(e => e.exam).Select(e => new ListTestWorkOrder
            {
                id_exam=e.id_exam,
                id_profile = null,
                name_test = e.exam.name,
                code = e.exam.code,

            }).ToListAsync();

            //Concatena exams
            if (listExams.Count >= 1) {
                // Exams are appended before profiles even though profiles were queried first, so
                // callers see exams sorted by name, then profiles sorted by `id_profile`.
                foreach (var item in listExams)
                {
                    listTest.Add(item);
                }
            }

            //Concatena perfiles
            if (listProfiles.Count >= 1)
            {
                foreach (var item in listProfiles)
                {
                    listTest.Add(item);
                }
            }
            return listTest;
        }

        /// <summary>
        /// Returns only id and `nim` for each of the company's orders, newest `created_at` first.
        /// </summary>
        public async Task<List<ListWorkOrderByCompany>> ListWorkOrdersByCompany(int id_company) {

            var workOrder = _context.WorkOrder.OrderByDescending(x => x.created_at).Where(x => x.id_company == id_company).Select(x => new ListWorkOrderByCompany
            {
                id_work_order = x.id_work_order,
                nim_work_order = x.nim
            }).ToListAsync();

            return await workOrder;
        }
        /// <summary>
        /// Same shape and order as `ListTestWorkOrder`, but each row carries the work-order link id
        /// (`id_work_order_exam` or `id_work_order_profile`) instead of the catalog id.
        /// </summary>
        public async Task<List<ListDetailWorkOrderTest>> ListDetailTests(int id_work_order)
        {

            List<ListDetailWorkOrderTest> listTest = new List<ListDetailWorkOrderTest>();

            // PERFILES
            List<ListDetailWorkOrderTest> listProfiles = await _context.WorkOrderProfile.OrderBy(p => p.id_profile).Where(p => p.id_work_order == id_work_order).Include(p => p.profile).Select(p => new ListDetailWorkOrderTest
            {
                id_work_order_exam = null,
                id_work_order_profile = p.id_work_order_profile,
                name_test = p.profile.name,
                code_test = p.profile.abbreviation,
            }).ToListAsync();

            // EXAMENES
            List<ListDetailWorkOrderTest> listExams = await _context.WorkOrderExam.OrderBy(e => e.exam.name).Where(e => e.id_work_order == id_work_order && e.id_work_order_profile == null).Include(e => e.exam).Select(e => new ListDetailWorkOrderTest
            {
                id_work_order_exam = e.id_work_order_exam,
                id_work_order_profile = null,
                name_test = e.exam.name,
                code_test = e.exam.code,

            }).ToListAsync();

            //Concatena exams
            if (listExams.Count >= 1)
            {
                // Exams go before profiles here as well, keeping both list methods in the same
                // order.
                foreach (var item in listExams)
                {
                    listTest.Add(item);
                }
            }

            //Concatena perfiles
            if (listProfiles.Count >= 1)
            {
                foreach (var item in listProfiles)
                {
                    listTest.Add(item);
                }
            }
            return listTest;
        }

        public async Task<List<WorkOrderInvoiceViewModel>> GetInfoWorkOrderInvoiceClient(int id_client)
        {

            // A null result means the client has no date range, so the invoice data is fetched
            // without dates.
            var dates = await GetDatesByClient(id_client);
            if (dates == null)
            {
                //INVOICE GENERAL
                return await GetDatesForRoutineInvoice(id_client);
            }
            else
            {
                //Elimino las horas de las fechas
                var dateIni = dates.date_start.Value;
                // `.Value` throws `InvalidOperationException` if either date is null, even when
                // the dates object itself exists.
                var dateEnd = dates.date_end.Value;
                // `.Date` sets the time to midnight, but `ToString()` still prints a time part,
                // formatted in the current culture.
                return await GetDatesForRoutineInvoice(id_client, dateIni.Date.ToString(), dateEnd.Date.ToString());
            }
        }

        /// <summary>
        /// The zero and empty-string defaults are forwarded unchanged.
        /// </summary>
        public async Task<List<WorkOrderInvoiceViewModel>> GetInfoWorkOrderByCompany(int id_company, int id_exam = 0, int id_profile = 0, string date_ini = "", string date_end = "") {

            return await GetListInvoiceAsync(id_company, id_exam, id_profile, date_ini, date_end);
        }
        public async Task<DetailUrgentCriticTest> DetailUrgentCriticTest(string date_from, string date_to, int? id_branch = null, string nim = null)
        {
            // Eager-loads profiles and exams with their catalog entries so the loaded orders carry
            // their tests.
            var query = _context.WorkOrder.Include(y => y.WorkOrderProfiles).ThenInclude(y => y.profile).Include(w => w.WorkOrderExams).ThenInclude(w => w.exam).Include(x => x.WorkOrderProfiles).ThenInclude(x => x.profile).AsQueryable(); ;

            // A given `nim` takes precedence: the date range and branch filter are then ignored.
            if (String.IsNullOrEmpty(nim) == false)
            {
                // Comparing upper-cased values makes the `nim` match case-insensitive.
                query = query.Where(w => w.nim.ToUpper() == nim.ToUpper());
            }
            else
            {
                // `DateTime.Parse` throws on empty or malformed input. Comparing dates only makes
                // both ends inclusive, so from and to set to the same day match every order
                // created that day.
                query = query.Where(w => w.created_at.Date >= DateTime.Parse(date_from).Date && w.created_at.Date <= DateTime.Parse(date_to).Date);
                if (id_branch.HasValue)
                    query = query.Where(w => w.id_branch == id_branch);
            }

            // Runs synchronously and loads every matching order before the per-order queries
            // below.
            List<WorkOrder> orders = query.ToList();

            var totalWorkOrder = 0;
            var totalTestWorkOrder = 0;

            foreach (var item in orders)
            {
                var id_work_order = item.id_work_order;
                // Exams with no `id_work_order_profile` count when the work-order exam is urgent
                // or the catalog exam is critical.
                List<WorkOrderExam> listExamWorkOrder = await _context.WorkOrderExam.Include(e => e.exam).Where(e => e.is_urgent == true || e.exam.is_critic == true).Where(e => e.id_work_order_profile == null).Where(e => e.id_work_order == id_work_order).ToListAsync();

                // Exams that have an `id_work_order_profile` use their profile's `is_urgent` flag
                // instead of their own, combined with the catalog exam's `is_critic`.
                List<WorkOrderExam> listExamProfile = await _context.WorkOrderExam.Include(w => w.workOrderProfile).Include(w => w.exam).Where(w => w.workOrderProfile.is_urgent == true || w.exam.is_critic == true).Where(w => w.id_work_order_profile != null).Where(w => w.id_work_order == id_work_order).ToListAsync();

                // An order is counted once, however many of its tests match.
                if (listExamWorkOrder.Count > 0 || listExamProfile.Count > 0) { 
                    totalWorkOrder++;
                }
                

                // For example, an order with two matching exams without a profile and one matching
                // exam under a profile adds 3 tests and 1 order.
                totalTestWorkOrder += listExamWorkOrder.Count() + listExamProfile.Count();
            }

            return new DetailUrgentCriticTest
            {
                total_workOrders_urgent_critic = totalWorkOrder,
                total_test_urgent_critic = totalTestWorkOrder,
            };


        }

    }
}
