/*
 * Lists, for one company, the work orders that still have exams or profiles not on any invoice
 * detail, with the price and discount of each pending item. All of the company's orders are loaded
 * first. For each order, two queries collect the exam and profile ids already invoiced, and the
 * remaining items are then queried with optional exam, profile and date filters. Orders left with
 * no pending item are dropped, and a final pass replaces each item's zero discount with the sum of
 * its discount rows.
 */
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
    public partial class WorkOrderService : IWorkOrderService
    {
        /// <summary>
        /// The exam and profile filters apply only when their id is above zero. The date filter
        /// applies only when both strings are non-empty, and each must be readable by
        /// DateTime.Parse once a time is appended.
        /// </summary>
        public async Task<List<WorkOrderInvoiceViewModel>> GetListInvoiceAsync(int id_company, int id_exam, int id_profile, string date_ini, string date_end)
        {
            // Loads every order of the company before any filtering. The item filters act per
            // order, so an order excluded by them is removed later rather than here.
            var data = await (from w in _context.WorkOrder.Include(w => w.patient)
                              where w.id_company == id_company
                              select new WorkOrderInvoiceViewModel
                              {
                                  id_work_order = w.id_work_order,
                                  id_company = w.id_company,
                                  id_patient = (int)w.id_patient,
                                  nim = w.nim,
                                  name = w.patient.name.ToUpper(),
                                  paternal_surname = w.patient.paternal_surname.ToUpper(),
                                  maternal_surname = w.patient.maternal_surname.ToUpper(),
                                  ExamsProfiles = new List<WorkOrderExamProfileInvoiceViewModel>()
                              }).ToListAsync();

            //Agregar examenes y perfiles que no se les ha generado ninguna cobranza
            foreach (WorkOrderInvoiceViewModel test in data)
            {
                // Traer listado de exámenes Invocices
                List<int?> listInvoiceExam = await (from i in _context.InvoiceDetails.Include(i => i.WorkOrderExam)
                                                    where i.WorkOrderExam.id_work_order == test.id_work_order
                                                    where i.id_work_order_exam != null
                                                    select (i.id_work_order_exam)).ToListAsync();
                // Traer listado de perfiles Invoice
                List<int?> listInvoiceProfile = await (from i in _context.InvoiceDetails.Include(p => p.WorkOrderProfile)
                                                       where i.WorkOrderProfile.id_work_order == test.id_work_order
                                                       where i.id_work_order_profile != null
                                                       select (i.id_work_order_profile)).ToListAsync();

                // Kept as an IQueryable so the optional exam and date filters below are added to
                // the same SQL query, which runs only when it is enumerated. Exams of a profile are
                // billed through their profile's line.
                var examsNotRelated = (from we in _context.WorkOrderExam.Include(we => we.exam).Include(we => we.Price)
                                       where we.id_work_order == test.id_work_order && we.id_work_order_profile == null && listInvoiceExam.Contains(we.id_work_order_exam) == false
                                       select we).AsQueryable();

                // Profiles are matched only against profile ids already on invoice details. Their
                // member exams were excluded from the exam query above.
                var profilesNotRelated = (from wp in _context.WorkOrderProfile.Include(wp => wp.profile).Include(wp => wp.ProfilePrice)
                                          where wp.id_work_order == test.id_work_order && listInvoiceProfile.Contains(wp.id_work_order_profile) == false
                                          select wp).AsQueryable();

                // This narrows only the exam items. Unless id_profile is also set, the order's
                // pending profiles are still returned.
                if (id_exam > 0)
                {
                    examsNotRelated = examsNotRelated.Where(e => e.id_exam == id_exam);
                }

                if (id_profile > 0)
                {
                    profilesNotRelated = profilesNotRelated.Where(e => e.id_profile == id_profile);
                }

                // Both bounds are inclusive and cover whole days. With the same date in both
                // strings, the range runs from 00:00:00 to 23:59:59 of that day.
                if (!String.IsNullOrEmpty(date_ini) && !String.IsNullOrEmpty(date_end))
                {
                    examsNotRelated = examsNotRelated.Where(e => e.created_at >= DateTime.Parse(date_ini + " 00:00:00") && e.created_at <= DateTime.Parse(date_end + " 23:59:59"));
                    profilesNotRelated = profilesNotRelated.Where(e => e.created_at >= DateTime.Parse(date_ini + " 00:00:00") && e.created_at <= DateTime.Parse(date_end + " 23:59:59"));
                }

                // Enumerating here runs the composed exam query. Each order therefore costs four
                // database queries before the discount pass.
                foreach (var e in examsNotRelated)
                {
                    // Exam items set only id_work_order_exam and start with a discount of 0.
                    test.ExamsProfiles.Add(new WorkOrderExamProfileInvoiceViewModel()
                    {
                        id_work_order_exam = e.id_work_order_exam,
                        name_test = e.exam.name.ToUpper(),
                        code_test = e.exam.code.ToUpper(),
                        price = e.Price.price,
                        discount = 0
                    });
                }
                foreach (var p in profilesNotRelated)
                {
                    // Profile items set only id_work_order_profile and take the code from the
                    // profile's abbreviation.
                    test.ExamsProfiles.Add(new WorkOrderExamProfileInvoiceViewModel()
                    {
                        id_work_order_profile = p.id_work_order_profile,
                        name_test = p.profile.name.ToUpper(),
                        code_test = p.profile.abbreviation.ToUpper(),
                        price = p.ProfilePrice.price,
                        discount = 0
                    });
                }
            }
            // Eliminar las ordenes que no tienen ningún examen o perfil para cobrar
            data.RemoveAll(x => x.ExamsProfiles.Count == 0);
            // Agregar descuentos para tomarlos en cuenta en el resumen
            foreach (var item in data)
            {
                if (item.ExamsProfiles.Count > 0)
                {
                    foreach (var e in item.ExamsProfiles)
                    {
                        // Each item carries exactly one of the two ids, so only one of these
                        // branches runs for it. This branch sums only discount rows that name this
                        // exam and no profile.
                        if (e.id_work_order_exam != null)
                        {
                            e.discount = _context.WorkOrderDiscount.Where(x => x.id_work_order_exam == e.id_work_order_exam).Where(x => x.id_work_order_profile == null).Sum(x => x.amount);
                        }
                        if (e.id_work_order_profile != null)
                        {
                            // Only discount rows tied to the profile itself, with no exam id,
                            // count toward a profile item's discount.
                            e.discount = _context.WorkOrderDiscount.Where(x => x.id_work_order_profile == e.id_work_order_profile).Where(x => x.id_work_order_exam == null).Sum(x => x.amount);
                        }
                    }
                }
            }
            // Every returned order holds at least one pending exam or profile. Each item's
            // discount is the summed amount and is not subtracted from its price.
            return data;
        }
    }
}
