/*
 * Builds, for one patient, the work orders that have no company, each listing only the exam and
 * profile lines not yet referenced by an invoice detail. Matching orders are loaded first with
 * empty line lists. Each order is then filled from separate queries on the shared _context, and
 * orders left with no lines are dropped before returning.
 */
using ClosedXML.Excel;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Data;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Linq;
using System.Web;
using System.Net.Mail;
using Microsoft.Extensions.Configuration;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        public async Task<List<WorkOrderInvoiceViewModel>> get_client_orders_invoice(int id_client)
        {
            // The id_company == null filter keeps only orders without a company. id_patient.Value
            // cannot be null here because the filter matches it against id_client. Patient names
            // come back upper-cased.
            var getWorkOrder = await _context.WorkOrder.Include(x => x.patient).Where(x => x.id_patient == id_client &&  x.id_company == null).Select(x => new WorkOrderInvoiceViewModel()
            {
                id_work_order = x.id_work_order,
                id_patient = x.id_patient.Value,
                nim = x.nim,
                name = x.patient.name.ToUpper(),
                paternal_surname = x.patient.paternal_surname.ToUpper(),
                maternal_surname = x.patient.maternal_surname.ToUpper(),
                ExamsProfiles = new List<WorkOrderExamProfileInvoiceViewModel>()
            }).ToListAsync();

            // Each order runs four awaited queries in turn, so N orders cost 4N extra round trips.
            foreach (var item in getWorkOrder)
            {
                // Collects the ids of this order's exam lines already present in InvoiceDetails.
                // Rows with a null id are filtered out before .Value is read.
                var invoiceExam = await _context.InvoiceDetails.Include(x => x.WorkOrderExam).Where(x => x.WorkOrderExam.id_work_order == item.id_work_order && x.id_work_order_exam != null).Select(x => x.id_work_order_exam.Value).ToListAsync();
                var invoiceProfile = await _context.InvoiceDetails.Include(x => x.WorkOrderProfile).Where(x => x.WorkOrderProfile.id_work_order == item.id_work_order && x.id_work_order_profile != null).Select(x => x.id_work_order_profile.Value).ToListAsync();

                // Only exam lines with no id_work_order_profile are listed, so exams that belong
                // to a profile are billed through their profile line. A line's discount is the sum
                // of all its WorkOrderDiscount amounts.
                var ordersExam = await _context.WorkOrderExam
                    .Include(x => x.exam)
                    .Include(x => x.Price)
                    .Where(x => x.id_work_order == item.id_work_order && x.id_work_order_profile == null)
                    .Where(x => !invoiceExam.Contains(x.id_work_order_exam))
                    .Select(x => new WorkOrderExamProfileInvoiceViewModel
                    {
                        id_work_order_exam = x.id_work_order_exam,
                        id_work_order_profile = null,
                        id_exam = x.id_exam,
                        name_test = x.exam.name,
                        code_test = x.exam.code,
                        price = x.Price.price,
                        discount = _context.WorkOrderDiscount.Where(d => d.id_work_order_exam == x.id_work_order_exam).Sum(d => d.amount),
                    }).ToListAsync();

                // Profile lines set no id_exam; their price is the profile's price.
                var ordersProfiles = await _context.WorkOrderProfile
                    .Include(x => x.profile)
                    .Where(x => x.id_work_order == item.id_work_order)
                    .Where(x => !invoiceProfile.Contains(x.id_work_order_profile))
                    .Select(x => new WorkOrderExamProfileInvoiceViewModel
                    {
                        id_work_order_exam = null,
                        id_work_order_profile = x.id_work_order_profile,
                        name_test = x.profile.name,
                        code_test = x.profile.abbreviation,
                        price = x.ProfilePrice.price,
                        discount = _context.WorkOrderDiscount.Where(d => d.id_work_order_profile == x.id_work_order_profile).Sum(d => d.amount),
                    }).ToListAsync();

                // Standalone exam lines come first, followed by profile lines.
                item.ExamsProfiles.AddRange(ordersExam);
                item.ExamsProfiles.AddRange(ordersProfiles);
            }

            // For example, an order whose two exams both already appear in InvoiceDetails ends
            // with zero lines and is omitted from the result.
            getWorkOrder.RemoveAll(x => x.ExamsProfiles.Count == 0);

            return getWorkOrder;
        }
    }
}
