/*
 * Builds the read-only detail view of one work order. It checks that the order exists, then loads
 * it with its patient and gender, branch and commercial line, and company. Three more queries
 * fetch its profiles, the exams outside any profile, and its doctors. Everything is merged into a
 * ViewDetailWorkOrder with formatted strings and a computed age, using the _context shared with
 * the rest of the partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        public async Task<ViewDetailWorkOrder> DetailWorkOrder(int id_work_order)
        {
            // Missing ids fail fast with KernelNotFoundException before the heavier query with
            // includes runs.
            if (await _context.WorkOrder.AnyAsync(w => w.id_work_order == id_work_order) == false) { throw new KernelNotFoundException(); }

            var workOrder = await _context.WorkOrder
                .Include(w => w.patient)
                .ThenInclude(w => w.Gender)
                .Include(w => w.branch)
                .Include(w => w.branch.CommercialLine)
                .Include(w => w.company)
                .FirstOrDefaultAsync(w => w.id_work_order == id_work_order);

            // The row can still vanish between the two queries, so the loaded result is checked
            // again.
            if (workOrder == null) { throw new KernelNotFoundException(); }

            // Each profile row carries the price from its linked ProfilePrice record, ordered by
            // profile id.
            List<ListProfileWorkOrder> listProfile = await _context.WorkOrderProfile
                .OrderBy(p => p.id_profile)
                .Where(p => p.id_work_order == id_work_order)
                .Include(p => p.profile)
                .Include(p => p.ProfilePrice)
                .Select(p => new ListProfileWorkOrder
                {
                    id_work_order_profile = p.id_work_order_profile,
                    id_profile = p.profile.id_profile,
                    name_profile = p.profile.name,
                    price = p.ProfilePrice.price
                }).ToListAsync();

            // Only exams whose id_work_order_profile is null are listed, so exams that belong to a
            // profile are left out here.
            List<ListExamWorkOrder> listExam = await _context.WorkOrderExam
                .OrderBy(e => e.exam.name)
                .Where(e => e.id_work_order == id_work_order && e.id_work_order_profile == null)
                .Include(e => e.exam)
                .Include(e => e.Price)
                .Select(e => new ListExamWorkOrder
                {
                    id_exam = e.exam.id_exam,
                    name = e.exam.name,
                    abbreviation = e.exam.abbreviation,
                    check_specimen = e.check_specimen,
                    price = e.Price.price,
                }).ToListAsync();

            // Doctor name, license, address and specialty are uppercased as part of the
            // projection.
            List<ListDoctorsWorkOrder> doctors = await _context.WorkOrderDoctors
                .Include(wd => wd.Doctor)
                .ThenInclude(wd => wd.Specialty)
                .OrderBy(wd => wd.Doctor.name)
                .Where(wd => wd.id_work_order == id_work_order)
                .Select(wd => new ListDoctorsWorkOrder
                {
                    id_doctor = wd.id_doctor,
                    name = wd.Doctor.name.ToUpper(),
                    professional_license = wd.Doctor.professional_license.ToUpper(),
                    phone = wd.Doctor.phone,
                    address = wd.Doctor.address.ToUpper(),
                    email = wd.Doctor.email,
                    specialty = wd.Doctor.Specialty.name.ToUpper()
                }).ToListAsync();

            int age = 0;
            // Value throws InvalidOperationException if the order has no patient id.
            int id_patient = workOrder.id_patient.Value;
            DateTime bday = workOrder.patient.birthday;
            // Subtracting the birthday's ticks from today gives a DateTime counted from year 1, so
            // its Year is elapsed years plus one. For example, born 10/05/1990 with today
            // 01/03/2024 gives about 33 years 10 months, Year 34, age 33.
            age = (DateTime.Today.AddTicks(-bday.Ticks).Year) - 1;

            // A null company becomes an empty string, and both dates are formatted dd/MM/yyyy.
            return new ViewDetailWorkOrder
            {
                nim = workOrder.nim,
                name_patient = workOrder.patient.name + " " + workOrder.patient.paternal_surname + " " + workOrder.patient.maternal_surname,
                patient_birth = workOrder.patient.birthday.ToString("dd/MM/yyyy"),
                age = age,
                gender = workOrder.patient.Gender.name,
                name_branch = workOrder.branch.code + " - " + workOrder.branch.name,
                name_commercial_line = workOrder.branch.CommercialLine.long_name.ToUpper(),
                name_company = workOrder.company == null ? "" : workOrder.company.code + " - " + workOrder.company.name,
                print_results = workOrder.print_results,
                send_email = workOrder.send_email,
                send_whatsapp = workOrder.send_whatsapp,
                send_doctor = workOrder.send_doctor,
                date_addmission = workOrder.created_at.ToString("dd/MM/yyyy"),
                observations = workOrder.observations,
                listProfile = listProfile,
                listExam = listExam,
                listDoctorsWorkOrders = doctors,
            };
        }
    }
}
