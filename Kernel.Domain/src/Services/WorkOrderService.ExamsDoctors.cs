/*
 * Builds work order data from the class's _context: a work order's exams grouped by profile, a
 * numbered list of the branch's company work orders from the current month, and adding or removing
 * links between doctors and work orders. Each method runs its own queries or saves on that
 * context, and no call order is needed between them.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        public async Task<List<ListExamProfileStatusView>> GetExambyWorkOrder(int id_work_order)
        {
            var listExamsF = new List<ListExamProfileStatusView>();
            // Loads every exam row of the work order with its order, income type, patient, profile
            // and exam section. The loop keeps the order this query returns, so that order decides
            // which exam of a profile creates the profile's entry.
            var workOrderExam = await _context.WorkOrderExam.Include(x => x.workOrder).ThenInclude(x => x.IncomeType).Include(x => x.workOrderProfile).ThenInclude(x => x.profile).Include(x => x.workOrder).ThenInclude(x => x.patient).Include(x => x.exam).ThenInclude(x => x.Section).Where(x => x.workOrder != null).OrderByDescending(x => x.workOrder.created_at).Where(x => x.workOrder.id_work_order == id_work_order).ToListAsync();

            List<ListProfileStatusView> listProfiles = new List<ListProfileStatusView>();
            List<ListExamStatusView> listExams = new List<ListExamStatusView>();
            foreach (var wExams in workOrderExam)
            {
                // Exams that belong to a work-order profile are grouped under that profile in
                // listProfiles. Exams ordered on their own go straight into the flat listExams.
                if (wExams.id_work_order_profile != null)
                {
                    // The first exam seen for a work-order profile creates its entry, and later
                    // ones are appended to it. For example, a profile with three exams yields one
                    // ListProfileStatusView with three items, and its id_status comes from the
                    // first exam.
                    var profile_star = listProfiles.Where(x => x.id_work_order_profile == wExams.id_work_order_profile).FirstOrDefault();
                    if (profile_star != null)
                    {
                        var exam_list = new ListExamStatusView { id_exam = wExams.exam.id_exam, name = wExams.exam.name, id_estatus = wExams.id_estatus_exam, id_work_order_exam = wExams.id_work_order_exam, check_box = false };

                        profile_star.listExam.Add(exam_list);
                    }
                    else
                    {

                        // The profile is looked up by id to get its name. If no profile is found,
                        // name_profile is null and this first exam is left out of the entry.
                        var search_profile = await _context.Profiles.Where(x => x.id_profile == wExams.workOrderProfile.id_profile).FirstOrDefaultAsync();
                        var profile_exam = await _context.ProfileExams.Where(x => x.id_profile == wExams.workOrderProfile.id_profile).ToListAsync();

                        var listExam = new List<ListExamStatusView>();
                        // Even when the profile lookup fails, the entry is still added below, so
                        // later exams of the same profile are still appended to it.
                        if (search_profile != null)
                        {
                            listExam.Add(new ListExamStatusView
                            {
                                id_exam = wExams.exam.id_exam,
                                name = wExams.exam.name,
                                id_estatus = wExams.id_estatus_exam == null ? null : wExams.id_estatus_exam,
                                id_work_order_exam = wExams.id_work_order_exam,
                                check_box=false
                            });
                        }
                        listProfiles.Add(new ListProfileStatusView
                        {
                            id_profile = wExams.workOrderProfile.id_profile,
                            id_work_order_profile = wExams.id_work_order_profile,
                            name_profile = search_profile?.name,
                            listExam = listExam,
                            id_status=wExams.id_estatus_exam
                        }) ;
                    }


                }
                else
                {
                    // Exams outside a profile get their id and name from a fresh Exams lookup, not
                    // from the included navigation.
                    var exam = await _context.Exams.Where(x => x.id_exam == wExams.id_exam).FirstOrDefaultAsync();
                    listExams.Add(new ListExamStatusView
                    {
                        id_exam = exam.id_exam,
                        name = exam.name,
                        id_estatus = wExams.id_estatus_exam == null ? null : wExams.id_estatus_exam,
                        id_work_order_exam=wExams.id_work_order_exam
                    });


                }
            }



            // The result always holds exactly one ListExamProfileStatusView. When the work order
            // has no exams, both lists in it are empty.
            listExamsF.Add(new ListExamProfileStatusView
            {
                listProfile = listProfiles,
                listExam = listExams,
                id_work_order=id_work_order
            });

            return listExamsF;
        }
        public async Task<List<Lista_Excel>> List_Excel(int id_branch)
        {
            List<Lista_Excel> listExamF = new List<Lista_Excel>();
            // Keeps work orders of the branch that have a company id that is neither null nor
            // zero. They must also have been created in the current month and year, as given by
            // the server's local DateTime.Now.
            var lista_excel = await _context.WorkOrder.Include(x => x.patient)

                .Include(x => x.company)
                .Where(x => x.id_branch == id_branch).Where(x => x.id_company != null && x.id_company !=0).Where(x => x.created_at.Month == DateTime.Now.Month && x.created_at.Year == DateTime.Now.Year).ToListAsync();
            // consecutivo numbers the rows 1, 2, 3 and so on, in the order the query returns them.
            int cont1 = 0;
            foreach (var item in lista_excel)
            {
                cont1++;
                listExamF.Add(new Lista_Excel
                {
                    nombre = item.patient == null ? null : item.patient.name + " " + item.patient.paternal_surname + " " + item.patient.maternal_surname,
                    company = item.company == null ? null : item.company.name,
                    consecutivo = cont1,
                    nim = item.nim
                }); ;
            }

            return listExamF;
        }
        public async Task<WorkOrderDoctorViewModel> DeleteDoctor(int id_work_order_doctor)
        {
            var workdoctor_result = await _context.WorkOrderDoctors.Where(s => s.id_work_order_doctor == id_work_order_doctor).FirstOrDefaultAsync();
            

            // A missing link raises KernelNotFoundException. On success the row is deleted and an
            // empty view model is returned.
            if (workdoctor_result == null)
            {
                throw new KernelNotFoundException();
            }
            _context.WorkOrderDoctors.Remove(workdoctor_result);
            await _context.SaveChangesAsync();

            return new WorkOrderDoctorViewModel();
        }
        public async Task SaveDoctor(int id_work_order, int id_doctor)
        {

            // An existing link for the same work order and doctor makes this call do nothing, so
            // repeated calls never add a duplicate row.
            var search = await _context.WorkOrderDoctors.Where(s => s.id_work_order == id_work_order && s.id_doctor==id_doctor).FirstOrDefaultAsync();
            if (search == null) {

                try
                {
                    var workdoctor = new WorkOrderDoctors()
                    {
                        id_work_order = id_work_order,
                        id_doctor = id_doctor
                    };

                    await _context.WorkOrderDoctors.AddAsync(workdoctor);
                    await _context.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        #region Commands


        #endregion

        #region Utilies
        private static readonly IFromFileUtility fromFileUtility = new();

        public static volatile Mutex blocked_list = new();
        #endregion
    }
}
