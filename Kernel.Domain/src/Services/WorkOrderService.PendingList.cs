/*
 * Builds a list of pending work orders from the work-order exams created between two dates that
 * belong to the selected sections, optionally filtered by exam status, specimen check and branch.
 * ListPending loads the matching exam rows with their order, profile, patient, income type and
 * section in one query. It then walks them in memory and groups them into one entry per work order
 * and processing branch. Each exam is placed either under its profile or in the order's loose exam
 * list, and the order's section names are collected along the way. The branch filter runs last, on
 * the grouped result.
 */
using Kernel.Data;
using Microsoft.AspNetCore.Http;
using System.Data.SqlClient;
using CodingSeb.ExpressionEvaluator;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.Interfaces;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Entities.Configuration;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using System.Data.Common;

using HtmlAgilityPack;


namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {


        /// <summary>
        /// Passing 0 for id_estatus or id_branch turns that filter off, and a null specimen keeps
        /// exams whether or not their specimen is checked; date1 and date2 must be strings
        /// DateTime.Parse accepts, or the query throws FormatException.
        /// </summary>
        public async Task<List<ListFilterWorkOrder>> ListPending(string date1, string date2, int id_branch, int id_estatus, List<ListSectionsWorkSheetDay> filtro_secciones, bool? specimen = null)
        {
            List<ListFilterWorkOrder> listWorkOrderDay = new List<ListFilterWorkOrder>();
            // Only the section ids are used, and they become an IN list in the query, so an empty
            // filtro_secciones matches no exam and the method returns an empty list.
            List<int> list_ids_sections = filtro_secciones.Select(x => { return x.id_section; }).ToList();
            List<WorkOrderExam> wExams = new();

            // The two queries are the same except that the else branch also keeps only exams whose
            // own status equals id_estatus.
            if (id_estatus == 0)
            {
                // Both date bounds are compared by calendar day and are inclusive, so date1 =
                // date2 returns that whole day; the descending order by creation time also sets
                // the order of the output, because groups are appended as their first exam is met.
                wExams = await _context.WorkOrderExam.Include(x => x.workOrder).Include(x => x.workOrderProfile)
                        .ThenInclude(x => x.profile).Include(x => x.workOrder)
                        .ThenInclude(x => x.patient).Include(x => x.workOrder)
                        .ThenInclude(x => x.IncomeType).Include(x => x.exam)
                        .ThenInclude(x => x.Section)
                        .OrderByDescending(x => x.workOrder.created_at).Where(x => x.workOrder != null)
                        .Where(x => x.workOrder.created_at.Date >= DateTime.Parse(date1).Date
                            && x.workOrder.created_at.Date <= DateTime.Parse(date2).Date)
                        .Where(x => list_ids_sections.Contains(x.exam.id_section)).ToListAsync();
            }
            else
            {
                wExams = await _context.WorkOrderExam.Include(x => x.workOrder).Include(x => x.workOrderProfile)
                        .ThenInclude(x => x.profile).Include(x => x.workOrder)
                        .ThenInclude(x => x.patient).Include(x => x.workOrder)
                        .ThenInclude(x => x.IncomeType).Include(x => x.exam)
                        .ThenInclude(x => x.Section)
                        .OrderByDescending(x => x.workOrder.created_at).Where(x => x.workOrder != null)
                        .Where(x => x.workOrder.created_at.Date >= DateTime.Parse(date1).Date
                            && x.workOrder.created_at.Date <= DateTime.Parse(date2).Date)
                        .Where(x => list_ids_sections.Contains(x.exam.id_section))
                        .Where(x => x.id_estatus_exam == id_estatus).ToListAsync();
            }

            // The specimen filter runs in memory after the query has returned, so the rows it
            // removes are still loaded from the database.
            if (specimen != null)
            {
                wExams = wExams.Where(x => x.check_specimen == specimen).ToList();
            }

            // Each pass makes up to three more database calls (maquila routing, status name,
            // branch name), so the number of round trips grows with the number of exams.
            foreach (var wExam in wExams)
            {
                List<ListProfileWorkOrder> listProfiles = new List<ListProfileWorkOrder>();
                List<ListExamWorkOrder> listExams = new List<ListExamWorkOrder>();
                List<ListSectionViewModel> listSections = new List<ListSectionViewModel>();
                int id_exam = wExam.id_exam;
                int id_new_branch = wExam.workOrder.id_branch, id_new_status = wExam.workOrder.id_estatus_order;
                // A maquila row for the order's branch and this exam sends the exam to another
                // branch, so the exam is grouped and reported under the destination branch instead
                // of the order's own branch.
                var valid_maquila = await _context.ExamBranchesMaquila.Include(x => x.BranchDestination)
                    .Where(x => x.id_branch_origin == wExam.workOrder.id_branch && x.id_exam == id_exam).FirstOrDefaultAsync();
                if (valid_maquila != null)
                {
                    id_new_branch = valid_maquila.id_branch_destination;
                }
                var filterStatus = await _context.Status.Where(x => x.id_estatus == wExam.id_estatus_exam).FirstOrDefaultAsync();
                // The grouping key is the work order id plus the processing branch, so one order
                // whose exams go to two branches yields two entries; for example, order 50 at
                // branch 3 with exam 10 sent to branch 7 and exam 11 kept local gives one entry
                // for branch 3 and one for branch 7.
                var valid_work_order = listWorkOrderDay.Where(x => x.id_work_order == wExam.workOrder.id_work_order && x.id_brach == id_new_branch).FirstOrDefault();
                var valid_branch_account = await _context.Branch.Where(x => x.id_branch == id_new_branch).FirstOrDefaultAsync();
                // When a group already exists, the new exam is added to it; when it doesn't, a new
                // group is built in the else branch further down.
                if (valid_work_order != null)
                {
                    // These are references to the lists already stored in the group, so the Add
                    // calls below update that group in place without writing it back.
                    listProfiles = valid_work_order.listProfile;
                    listExams = valid_work_order.listExam;
                    listSections = valid_work_order.listSections;
                    // An exam with a work-order profile is nested under that profile; one without
                    // goes into the order's flat exam list.
                    if (wExam.id_work_order_profile != null)
                    {
                        // Profiles inside a group are matched by work-order profile id, so for
                        // exams A and B of the same profile plus a loose exam C, the result is one
                        // profile holding A and B and a flat list holding C.
                        var valid_profile = listProfiles.Where(x => x.id_work_order_profile == wExam.id_work_order_profile).FirstOrDefault();
                        if (valid_profile != null)
                        {
                            var profileExams = valid_profile.listExam;
                            profileExams.Add(new ListExamWorkOrder
                            {
                                id_exam = wExam.id_exam,
                                name = wExam.exam.name,
                                abbreviation = wExam.exam.abbreviation,
                                check_specimen = wExam.check_specimen,
                                is_urgent = wExam.is_urgent,
                                is_critic = wExam.exam.is_critic,
                                id_estatus_exam = wExam.id_estatus_exam,
                                name_status = filterStatus.nombre,
                                is_maquila = valid_maquila != null ? true : false,
                                branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                                id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : default(int?)
                            });

                        }
                        else
                        {
                            // The first exam seen for a profile creates the profile entry, holding
                            // a new one-item exam list.
                            List<ListExamWorkOrder> exems = new List<ListExamWorkOrder>();
                            exems.Add(new ListExamWorkOrder
                            {
                                id_exam = wExam.id_exam,
                                name = wExam.exam.name,
                                abbreviation = wExam.exam.abbreviation,
                                check_specimen = wExam.check_specimen,
                                is_urgent = wExam.is_urgent,
                                is_critic = wExam.exam.is_critic,
                                id_estatus_exam = wExam.id_estatus_exam,
                                name_status = filterStatus.nombre,
                                is_maquila = valid_maquila != null ? true : false,
                                branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                                id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : default(int?)
                            });
                            listProfiles.Add(new ListProfileWorkOrder
                            {
                                id_work_order_profile = wExam.id_work_order_profile ?? 0,
                                id_profile = wExam.workOrderProfile.id_profile,
                                name_profile = wExam.workOrderProfile.profile.name,
                                is_urgent = wExam.workOrderProfile.is_urgent,
                                listExam = exems
                            });
                        }
                    }
                    else
                    {
                        listExams.Add(new ListExamWorkOrder
                        {
                            id_exam = wExam.id_exam,
                            name = wExam.exam.name,
                            abbreviation = wExam.exam.abbreviation,
                            check_specimen = wExam.check_specimen,
                            is_urgent = wExam.is_urgent,
                            is_critic = wExam.exam.is_critic,
                            id_estatus_exam = wExam.id_estatus_exam,
                            name_status = filterStatus.nombre,
                            is_maquila = valid_maquila != null ? true : false,
                            branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                            id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : default(int?),
                        });
                    }

                    // Section names are compared after ToUpper, so "Química" and "QUÍMICA" count
                    // as one section; the name as first seen is the one kept.
                    if (!listSections.Any(x => x.name_section.ToUpper() == wExam.exam.Section.name.ToUpper()))
                    {
                        listSections.Add(new ListSectionViewModel
                        {
                            name_section = wExam.exam.Section.name
                        });
                    }
                }
                else
                {
                    // The group is built with the same profile, flat-exam and section rules as
                    // above, starting from empty lists.
                    listProfiles = new List<ListProfileWorkOrder>();
                    listExams = new List<ListExamWorkOrder>();
                    listSections = new List<ListSectionViewModel>();
                    if (wExam.id_work_order_profile != null)
                    {
                        List<ListExamWorkOrder> exems = new List<ListExamWorkOrder>();
                        exems.Add(new ListExamWorkOrder
                        {
                            id_exam = wExam.id_exam,
                            name = wExam.exam.name,
                            abbreviation = wExam.exam.abbreviation,
                            check_specimen = wExam.check_specimen,
                            is_urgent = wExam.is_urgent,
                            is_critic = wExam.exam.is_critic,
                            id_estatus_exam = wExam.id_estatus_exam,
                            name_status = filterStatus.nombre,
                            is_maquila = valid_maquila != null ? true : false,
                            branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                            id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : default(int?),
                        });
                        listProfiles.Add(new ListProfileWorkOrder
                        {
                            id_work_order_profile = wExam.id_work_order_profile ?? 0,
                            id_profile = wExam.workOrderProfile.id_profile,
                            name_profile = wExam.workOrderProfile.profile.name,
                            is_urgent = wExam.workOrderProfile.is_urgent,
                            listExam = exems
                        });
                    }
                    else
                    {
                        listExams.Add(new ListExamWorkOrder
                        {
                            id_exam = wExam.id_exam,
                            name = wExam.exam.name,
                            abbreviation = wExam.exam.abbreviation,
                            check_specimen = wExam.check_specimen,
                            is_urgent = wExam.is_urgent,
                            is_critic = wExam.exam.is_critic,
                            id_estatus_exam = wExam.id_estatus_exam,
                            name_status = filterStatus.nombre,
                            is_maquila = valid_maquila != null ? true : false,
                            branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                            id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : default(int?),
                        });
                    }

                    if (!listSections.Any(x => x.name_section.ToUpper() == wExam.exam.Section.name.ToUpper()))
                    {
                        listSections.Add(new ListSectionViewModel
                        {
                            name_section = wExam.exam.Section.name
                        });
                    }

                    // The group is only added to the result after its first exam has been placed,
                    // so every entry holds at least one exam, either flat or under a profile.
                    listWorkOrderDay.Add(
                    new ListFilterWorkOrder
                    {
                        nim = wExam.workOrder.nim == "" ? null : wExam.workOrder.nim,
                        admision_date = wExam.workOrder.created_at.Date.ToString("dd/MM/yyyy"),
                        name_patient = wExam.workOrder.patient.name + " " + wExam.workOrder.patient.paternal_surname + " " + wExam.workOrder.patient.maternal_surname,
                        id_brach = id_new_branch,
                        name_branch = valid_branch_account != null ? valid_branch_account.name : "",
                        id_work_order = wExam.id_work_order,
                        income_type = wExam.workOrder.IncomeType.name,
                        listExam = listExams,
                        listProfile = listProfiles,
                        listSections = listSections,
                        id_status = id_new_status,
                    }
                );
                }
            }
            // The branch filter checks the processing branch, not the order's origin: in the
            // example above, asking for branch 3 returns the entry with exam 11 only, and asking
            // for branch 7 returns the entry with exam 10 only.
            if (id_branch != 0)
            {
                listWorkOrderDay = listWorkOrderDay.Where(x => x.id_brach == id_branch).ToList();
            }

            // The entries keep the order in which their first exam appeared, which is newest work
            // order first.
            return listWorkOrderDay;
        }
    }
}
