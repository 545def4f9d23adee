/*
 * Returns one report row for each work order discount created in a date range. The method loads
 * the discounts together with their exam or profile, price, work order and patient. It can keep
 * only one kind of discount and then turns each discount into a DetailDiscount. The result can be
 * narrowed by a nim substring.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService: IWorkOrderService
    {
       
        public async Task<List<DetailDiscount>> GetWorkOrdersDiscounts(string date_from, string date_to, int type_discount, string nim)
        {
            // The range runs from the start of the from-day through 23:59:59 of the to-day, so
            // both end days are included.
            DateTime first = DateTime.Parse(date_from);
            DateTime dateFrom = first.Date;
            first = DateTime.Parse(date_to);
            first = first.Date;
            first = first.AddHours(23);
            first = first.AddMinutes(59);
            DateTime dateTo = first.AddSeconds(59);

            // All discounts in the range are loaded first; the filters by kind and by nim run in
            // memory afterwards.
            List<WorkOrderDiscount> query =await _context.WorkOrderDiscount
                .Where(x=>x.created_at.Date>=dateFrom && x.created_at<=dateTo)
                .Include(x=>x.workOrderExam)
                .Include(x=>x.workOrderExam)
                .ThenInclude(x=>x.exam)
                .Include(x=>x.workOrderExam)
                .ThenInclude(x=>x.Price)
                .Include(x=>x.workOrderExam)
                .ThenInclude(x=>x.workOrder)
                .ThenInclude(x=>x.patient)
                .Include(x=>x.workOrderProfile)
                .Include(x=>x.workOrderProfile)
                .ThenInclude(x=>x.profile)
                .Include(x=>x.workOrderProfile)
                .ThenInclude(x=>x.ProfilePrice)
                .Include(x=>x.workOrderProfile)
                .ThenInclude(x=>x.workOrder)
                .ThenInclude(x=>x.patient)
                .ToListAsync();
            List<DetailDiscount> discounts = new List<DetailDiscount>();
            // A type_discount of 1 keeps special discounts, 2 keeps common ones and 3 keeps
            // agreements; any other value keeps every discount.
            if (type_discount == 1)
            {
                query = query.Where(x => x.id_special_discount.HasValue).ToList();
            }
            else if (type_discount == 2)
            {
                query = query.Where(x => x.id_common_discount.HasValue).ToList();
            }
            else if (type_discount == 3)
            {
                query = query.Where(x => x.id_agreement.HasValue).ToList();
            }
            foreach (var row in query)
            {
                DetailDiscount det = new DetailDiscount();
                det.id_work_order_discount = row.id_work_order_discount;
                // The variable is declared dynamic so that the code after the branch can read
                // workOrder from either an exam or a profile without knowing its type.
                dynamic temp = null;
                // A row with no exam id is read as a profile discount.
                if (row.id_work_order_exam != null)
                {
                    det.id_exam = row.workOrderExam.id_exam;
                    temp = row.workOrderExam;
                    det.nim = temp.workOrder.nim;
                    // The label is the name followed by the code in brackets, for example a name
                    // of Glucose with a code of GLU gives "Glucose[GLU]".
                    det.name_exam = temp.exam.name + "[" + temp.exam.code + "]";
                    det.name_patient = temp.workOrder.patient.name + " " + temp.workOrder.patient.paternal_surname + 
                        " " + temp.workOrder.patient.maternal_surname;
                    int id_work_order = (int)temp.workOrder.id_work_order;
                }
                else
                {
                    det.id_profile = row.workOrderProfile.id_profile;
                    temp = row.workOrderProfile;
                    det.nim = temp.workOrder.nim;
                    det.name_profile = temp.profile.name + "[" + temp.profile.abbreviation + "]";
                    det.name_patient = temp.workOrder.patient.name + " " + temp.workOrder.patient.paternal_surname + 
                        " " + temp.workOrder.patient.maternal_surname;
                    int id_work_order = (int)temp.workOrder.id_work_order;
                }
                det.percentage = row.percentage;
                // The list price is the exam's price, or the profile's price for a profile discount.
                decimal price = row.id_work_order_exam != null ? row.workOrderExam.Price.price : row.workOrderProfile.ProfilePrice.price;
                det.price = (float)price;
                det.discount = (float)row.amount;
                // The price after the discount is the list price minus the stored amount, for
                // example 200 - 50 = 150. Values are computed in decimal and converted to float
                // only for the DTO.
                det.price_discount = (float)(price - row.amount);
                string tipo = "";
                // A common discount is checked first, so a row that carries more than one discount
                // id is labelled as common. A row with no discount id gets an empty label.
                if (row.id_common_discount.HasValue)
                {
                    tipo = "Descuento comun";
                }
                else if (row.id_special_discount.HasValue)
                {
                    tipo = "Descuento especial";
                }else if(row.id_agreement.HasValue){
                    tipo = "Convenio";
                }
                det.type_discount = tipo;
                det.date = row.created_at;
                var nom = temp.workOrder.nim;
                // A nim of "NA" turns the filter off. Any other value keeps rows whose work order
                // nim contains it as a case-sensitive substring.
                if(nim!= "NA"){
                    if (nom.Contains(nim)) {
                        discounts.Add(det);
                    }
                }
                else
                {
                    discounts.Add(det);
                }
            }
            return discounts;
        }
    }
}
