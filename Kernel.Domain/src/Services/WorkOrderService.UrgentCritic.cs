/*
 * Lists work orders that have urgent or critical exams, and builds a per-day chart of such exams.
 * The listing method projects orders with their exams and profiles and filters them by NIM or by
 * date range and branch. It then keeps only orders with at least one flagged exam row and attaches
 * the distinct section names of their exams. The chart method counts flagged exam rows per order
 * creation day, most frequent day first. Both methods read through the shared `_context` and parse
 * their date strings with `DateTime.Parse`, which throws on text it cannot read.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        public async Task<List<ListFilterWorkOrder>> ListDetailUrgentCriticTest(string date_from, string date_to, int? id_branch = null, string nim = null)
        {
            // Each profile's listExam takes only the exams of the order that belong to that
            // profile. Standalone exams are those with no profile id.
            var query = _context.WorkOrder.OrderByDescending(wo => wo.created_at).Include(wo => wo.patient).Include(wo => wo.branch).Include(wo => wo.IncomeType).Include(wo => wo.WorkOrderExams).ThenInclude(wo => wo.exam).Include(wo => wo.WorkOrderProfiles).ThenInclude(p => p.profile)
                .Select(wo => new ListFilterWorkOrder
                {
                    nim = wo.nim,
                    admision_date = wo.created_at.Date.ToString(),
                    created_date = wo.created_at,
                    name_patient = wo.patient.name + " " + wo.patient.paternal_surname + " " + wo.patient.maternal_surname,
                    id_brach = wo.id_branch,
                    name_branch = wo.branch.name,
                    id_work_order = wo.id_work_order,
                    income_type = wo.IncomeType.name,
                    listProfile = wo.WorkOrderProfiles.Select(p => new ListProfileWorkOrder
                    {
                        id_work_order_profile = p.id_work_order_profile,
                        id_profile = p.id_profile,
                        name_profile = p.profile.name,
                        price = p.ProfilePrice.price,
                        listExam = p.workOrder.WorkOrderExams.Where(we => we.id_work_order_profile == p.id_work_order_profile).Select(we => new ListExamWorkOrder
                        {
                            id_exam = we.id_exam,
                            name = we.exam.name,
                            abbreviation = we.exam.abbreviation,
                            check_specimen = we.check_specimen,

                        }).ToList(),
                    }).ToList(),
                    listExam = wo.WorkOrderExams.Where(we => we.id_work_order_profile == null).Select(we => new ListExamWorkOrder
                    {
                        id_exam = we.id_exam,
                        name = we.exam.name,
                        abbreviation = we.exam.abbreviation,
                        check_specimen = we.check_specimen,
                        price = we.Price.price
                    }).ToList()
                })
              ;

            // A non-empty NIM takes precedence, so the date range and branch are then ignored.
            if (!string.IsNullOrEmpty(nim))
                query = query.Where(wo => wo.nim == nim);
            else
            {
                // Both bounds are inclusive and compare calendar dates only, so equal from and to
                // dates return that whole day.
                query = query.Where(wo => wo.created_date.Value.Date >= DateTime.Parse(date_from).Date && wo.created_date.Value.Date <= DateTime.Parse(date_to).Date);
                if (id_branch.HasValue)
                    query = query.Where(wo => wo.id_brach == id_branch);
            }


            // The query runs here, so the later filtering works on in-memory results that keep the
            // newest-first order.
            var list_work_orders = query.ToList();
            List<int> listProfiles = new List<int>();
            foreach (var list in list_work_orders)
            {
                // An exam row is flagged when its profile is urgent, its exam is critical, or the
                // row itself is urgent. The order id is added once per flagged row, so an order
                // with three flagged exams adds its id three times.
                foreach (var listProfile in await _context.WorkOrderExam.Include(we => we.workOrderProfile).Include(we => we.exam).Where(we => we.id_work_order == list.id_work_order).Where(we => we.workOrderProfile.is_urgent == true || we.exam.is_critic == true || we.is_urgent == true).Select(we => we.id_work_order).ToListAsync())
                    listProfiles.Add(listProfile);
            }
            // When no order has a flagged exam, the result is an empty list.
            if (listProfiles.Count() == 0)
                list_work_orders = new List<ListFilterWorkOrder>();
            else
            {
                // Removes the repeated ids. For example, ids 7, 7, 7 and 9 become 7 and 9.
                List<int> listTmp = listProfiles.GroupBy(x => x).Select(x => x.Key).ToList();

                // Filtering the materialized list keeps the newest-first order.
                list_work_orders = list_work_orders.Where(lp => listTmp.Contains(lp.id_work_order)).ToList();
            }

            foreach (ListFilterWorkOrder item in list_work_orders)
            {
                // Sections are gathered from standalone exams and from each profile's exams. Each
                // exam triggers its own database lookup, and `FirstAsync` throws if the exam id is
                // not found.
                List<ListSectionViewModel> listSections = new List<ListSectionViewModel>();
                foreach (var exam in item.listExam)
                {
                    var exams = await _context.Exams.Where(e => e.id_exam == exam.id_exam).Include(e => e.Section).FirstAsync();
                    listSections.Add(new ListSectionViewModel() { name_section = exams.Section.name });
                }
                foreach (var p in item.listProfile)
                {
                    foreach (var ex in p.listExam)
                    {
                        var exam = await _context.Exams.Where(e => e.id_exam == ex.id_exam).Include(e => e.Section).FirstAsync();
                        listSections.Add(new ListSectionViewModel() { name_section = exam.Section.name });
                    }
                }

                // Grouping on the name collapses duplicates. For example, three exams in two
                // sections give two entries.
                item.listSections = listSections.GroupBy(ls => ls.name_section).Select(ls => new ListSectionViewModel { name_section = ls.Key }).ToList();
            }
            return list_work_orders;
        }

        /// <summary>
        /// Counts exam rows rather than orders. An order with two flagged exams on one day adds 2
        /// to that day.
        /// </summary>
        public async Task<ChartWorkOrderUrgentCriticModel> GetChartWorkOrderUrgentCritics(string date_from, string date_to, int? id_branch = null, string nim = null)
        {
            // Filtering runs in the database, while grouping and formatting run in memory after
            // `ToListAsync`. Days are labelled dd/MM/yyyy and sorted by count, highest first, not
            // by date.
            var list_cursor =
              (await _context.WorkOrderExam.Include(w => w.workOrderProfile).Include(w => w.exam).Include(w => w.workOrder).Where(w => w.workOrder.created_at.Date >= DateTime.Parse(date_from).Date && w.workOrder.created_at.Date <= DateTime.Parse(date_to).Date).Where(w => w.exam.is_critic == true || w.is_urgent == true || w.workOrderProfile.is_urgent == true).ToListAsync()).GroupBy(w => w.workOrder.created_at.Date).Select(wo => new Tuple<string, int>(wo.Key.ToString("dd/MM/yyyy"), wo.Count())).OrderByDescending(wo => wo.Item2).ToList();
            List<string> categories = new List<string>();
            List<int> values = new List<int>();
            // Filling both lists in the same loop keeps each category at the same index as its
            // value.
            foreach (Tuple<string, int> wo in list_cursor)
            {
                categories.Add(wo.Item1);
                values.Add(wo.Item2);

            }
            // The chart has one series whose data lines up index by index with `Categories`.
            return new ChartWorkOrderUrgentCriticModel()
            {
                Categories = categories,
                Series = new List<ChartSeriesViewModel<int>>(){new ChartSeriesViewModel<int>()
                {

                    name = "Ingresos criticos / urgentes",
                    data = values

                }}
            };



        }
    }
}
