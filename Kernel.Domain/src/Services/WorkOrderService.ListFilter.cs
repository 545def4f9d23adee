/*
 * Builds a per-day list of work orders from their individual exam rows, grouped by work order and
 * by the branch that actually processes each exam. One query loads all exam rows in the date range
 * whose exam belongs to one of the requested sections; each row is then folded into a result
 * entry, either an existing one or a new one. An exam with an ExamBranchesMaquila record for its
 * origin branch is attributed to that record's destination branch, so one work order can yield
 * several entries. Branch and status filters are applied only after grouping, and an empty status
 * match raises a conflict exception.
 */
using Kernel.Data;
using Kernel.Entities.Configuration;
using Kernel.Domain.Exceptions;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using ClosedXML.Excel;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        /// <summary>
        /// listar filtro de ordenes de trabajo dias
        /// </summary>
        /// <param name="date1"></param>
        /// <param name="date2"></param>
        /// <param name="id_branch"></param>
        /// <param name="filtro_secciones"></param>
        /// <param name="id_estatus_order"></param>
        /// <returns></returns>
        public async Task<List<ListFilterWorkOrder>> ListFilter(string date1, string date2, int id_branch,
            List<ListSectionsWorkSheetDay> filtro_secciones, int id_estatus_order)
        {
            // Holds the result and also serves as the lookup table for grouping: each later row is
            // matched against entries already added here by work order id and resolved branch.
            List<ListFilterWorkOrder> listWorkOrderDay = new List<ListFilterWorkOrder>();
            // A null filtro_secciones throws here. An empty one makes the Contains test below
            // false for every row, so no exams load and the method returns an empty list, or
            // throws if a status filter is given.
            List<int> list_ids_sections = filtro_secciones.Select(x => x.id_section).ToList();
            // The includes load everything the loop reads: the profile and its name, the patient,
            // the income type, and the exam's section. Both date bounds are compared on the
            // calendar day only, so every order created on date1 or date2 is included. Rows are
            // sorted newest work order first, and entries are appended to the result in that
            // order.
            var examsWork = await _context.WorkOrderExam
                                        .Include(x => x.workOrderProfile)
                                        .ThenInclude(x => x.profile)
                                        .Include(x => x.workOrder)
                                        .ThenInclude(x => x.patient)
                                        .Include(x => x.workOrder)
                                        .ThenInclude(x => x.IncomeType)
                                        .Include(x => x.exam)
                                        .ThenInclude(x => x.Section)
                                        .OrderByDescending(x => x.workOrder.created_at)
                                        .Where(x => x.workOrder != null &&
                                             x.workOrder.created_at.Date >= DateTime.Parse(date1).Date &&
                                             x.workOrder.created_at.Date <= DateTime.Parse(date2).Date &&
                                             list_ids_sections.Contains(x.exam.id_section) &&
                                             x.id_work_order_exam != 20)
                                        .ToListAsync();

            // Each exam row is handled once: it lands either in a profile's exam list or in the
            // entry's individual exam list, and its section is recorded for that entry.
            foreach (var wExams in examsWork)
            {
                //workOrderProfile
                List<ListProfileWorkOrder> listProfileWorkOrder = new List<ListProfileWorkOrder>();
                // These starting lists are always replaced in either branch below; they only give
                // the variables a value.
                List<ListExamWorkOrder> listExamWorkOrder = new List<ListExamWorkOrder>();
                // Section names collected here end up on the entry as a deduplicated list of the
                // sections its exams belong to.
                List<ListSectionViewModel> listSections = new List<ListSectionViewModel>();

                // Kept in a local so the maquila query below compares against a plain value for
                // this row's exam.
                int id_exam = wExams.id_exam;

                // Starts as the work order's own branch and is overridden only when the exam is
                // sent to another branch.
                int id_new_branch = wExams.workOrder.id_branch;

                // Runs one query per exam row. BranchDestination is included because its name is
                // copied into every exam item built from this row.
                var valid_maquila = await _context.ExamBranchesMaquila.Include(x => x.BranchDestination).Where(x => x.id_branch_origin == wExams.workOrder.id_branch
                                                                            && x.id_exam == id_exam).FirstOrDefaultAsync();

                // When a maquila record exists, the exam is attributed to the destination branch.
                // For example, work order 5 at branch 1 with exam A sent to branch 3 and exam B
                // kept produces two entries, (5, 1) and (5, 3).
                if (valid_maquila != null)
                {
                    id_new_branch = valid_maquila.id_branch_destination;
                }

                // revisa si ya ha sido agregada esta orden de trabajo con esta sucursal
                var valid_work_order = listWorkOrderDay.Where(x => x.id_work_order == wExams.workOrder.id_work_order
                                                             && x.id_brach == id_new_branch).FirstOrDefault();

                // Runs for every row, but its result is read only when a new entry is created; a
                // missing branch gives an empty branch name there.
                var branch = await _context.Branch.Where(x => x.id_branch == id_new_branch).FirstOrDefaultAsync();

                // An entry already exists for this work order and resolved branch, so the row is
                // merged into that entry instead of creating a duplicate.
                if (valid_work_order != null)
                {
                    // These lists are the same instances stored on the existing entry, so adding
                    // to them updates that entry in place. An empty exam list is swapped for a new
                    // one, which the individual-exam branch stores back below.
                    listProfileWorkOrder = valid_work_order.listProfile;

                    // The fresh list takes effect only if this row is an individual exam, because
                    // only that branch assigns it back to the entry.
                    listExamWorkOrder = valid_work_order.listExam.Count > 0 ? valid_work_order.listExam : new List<ListExamWorkOrder>();
                    // po secciones
                    listSections = valid_work_order.listSections;

                    //perfiles
                    if (wExams.id_work_order_profile != null)
                    {
                        // Profiles are matched by the work order profile id, so exams of the same
                        // profile instance collect under one profile item in this entry.
                        var profileWork = listProfileWorkOrder.Where(x => x.id_work_order_profile == wExams.id_work_order_profile).FirstOrDefault();

                        // The profile is already on this entry, so the exam is added to the
                        // profile's existing list, which the entry holds by reference.
                        if (profileWork != null)
                        {
                            // This is the same list the profile item holds, so adding to it
                            // updates the entry directly.
                            var listExam = profileWork.listExam;

                            listExam.Add(new ListExamWorkOrder
                            {
                                id_exam = wExams.id_exam,
                                // nombre del examen
                                name = wExams.exam.name,
                                // abreviatura del examen
                                abbreviation = wExams.exam.abbreviation,
                                //muestra del examen
                                check_specimen = wExams.check_specimen,
                                // urgencia del examen
                                is_urgent = wExams.is_urgent,
                                is_critic = wExams.exam.is_critic,
                                is_maquila = valid_maquila == null ? false : true,
                                branch_maquila = valid_maquila == null ? "" : valid_maquila.BranchDestination.name,
                                id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null,
                                id_work_order_exam = wExams.id_work_order_exam,
                                refused_check_specimen = wExams.refused_check_specimen,
                                check_forwarded = wExams.check_forwarded,
                                is_send1 = wExams.is_send1,
                                is_send2 = wExams.is_send2,
                                is_send3 = wExams.is_send3
                            });
                        }
                        else
                        {
                            // First exam seen for this profile in this entry, so a new profile
                            // item is built that starts with this single exam.
                            var listExams = new List<ListExamWorkOrder>();
                            // Both names refer to the same list, which becomes the new profile's
                            // listExam below.
                            var list = listExams;

                            list.Add(new ListExamWorkOrder
                            {
                                id_exam = wExams.id_exam,
                                // nombre del examen
                                name = wExams.exam.name,
                                // abreviatura del examen
                                abbreviation = wExams.exam.abbreviation,
                                //muestra del examen
                                check_specimen = wExams.check_specimen,
                                // urgencia del examen
                                is_urgent = wExams.is_urgent,
                                is_critic = wExams.exam.is_critic,
                                is_maquila = valid_maquila == null ? false : true,
                                branch_maquila = valid_maquila == null ? "" : valid_maquila.BranchDestination.name,
                                id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null,
                                id_work_order_exam = wExams.id_work_order_exam,
                                refused_check_specimen = wExams.refused_check_specimen,
                                check_forwarded = wExams.check_forwarded,
                                is_send1 = wExams.is_send1,
                                is_send2 = wExams.is_send2,
                                is_send3 = wExams.is_send3
                            });

                            //lista de perfiles
                            listProfileWorkOrder.Add(new ListProfileWorkOrder
                            {
                                id_work_order_profile = (int)wExams.id_work_order_profile,
                                id_profile = wExams.workOrderProfile.id_profile,
                                name_profile = wExams.workOrderProfile.profile.name,
                                is_urgent = wExams.workOrderProfile.is_urgent,
                                listExam = listExams,
                                name = wExams.workOrderProfile.profile.name
                            });
                        }
                    }
                    // examenes individuales
                    else
                    {
                        // Alias of listExamWorkOrder, so the add below goes into whichever list
                        // was chosen from the existing entry.
                        var listExams = listExamWorkOrder;

                        listExams.Add(new ListExamWorkOrder
                        {
                            id_exam = wExams.id_exam,
                            // nombre del examen
                            name = wExams.exam.name,
                            // abreviatura del examen
                            abbreviation = wExams.exam.abbreviation,
                            //muestra del examen
                            check_specimen = wExams.check_specimen,
                            // urgencia del examen
                            is_urgent = wExams.is_urgent,
                            is_critic = wExams.exam.is_critic,
                            is_maquila = valid_maquila == null ? false : true,
                            branch_maquila = valid_maquila == null ? "" : valid_maquila.BranchDestination.name,
                            id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null,
                            id_work_order_exam = wExams.id_work_order_exam,
                            refused_check_specimen = wExams.refused_check_specimen,
                            check_forwarded = wExams.check_forwarded,
                            is_send1 = wExams.is_send1,
                            is_send2 = wExams.is_send2,
                            is_send3 = wExams.is_send3
                        });
                        // Assigns the list back to the entry. When it was replaced by a new list
                        // above, this is what attaches it; otherwise it is the same instance.
                        valid_work_order.listExam = listExamWorkOrder;
                    }

                    // agrega secciones sin ser repetidas
                    if (!listSections.Any(x => x.name_section.ToUpper() == wExams.exam.Section.name.ToUpper()))
                    {
                        // Sections are compared case-insensitively through ToUpper, and the first
                        // spelling seen is the one kept.
                        listSections.Add(new ListSectionViewModel { name_section = wExams.exam.Section.name });
                    }
                }
                else
                {
                    //perfiles
                    listProfileWorkOrder = new List<ListProfileWorkOrder>();
                    // examenes
                    listExamWorkOrder = new List<ListExamWorkOrder>();
                    // secciones
                    listSections = new List<ListSectionViewModel>();

                    // New entry: a profile exam becomes a profile item with a one-exam list, and
                    // the individual exam list starts empty.
                    if (wExams.id_work_order_profile != null)
                    {
                        // exams para el perfil
                        var listExam = new List<ListExamWorkOrder>();
                        // This list belongs only to the new profile item; later rows for the same
                        // profile find it through listProfile and add to it there.
                        listExam.Add(new ListExamWorkOrder
                        {
                            id_exam = wExams.id_exam,
                            // nombre del examen
                            name = wExams.exam.name,
                            // abreviatura del examen
                            abbreviation = wExams.exam.abbreviation,
                            //muestra del examen
                            check_specimen = wExams.check_specimen,
                            // urgencia del examen
                            is_urgent = wExams.is_urgent,
                            is_critic = wExams.exam.is_critic,
                            is_maquila = valid_maquila == null ? false : true,
                            branch_maquila = valid_maquila == null ? "" : valid_maquila.BranchDestination.name,
                            id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null,
                            id_work_order_exam = wExams.id_work_order_exam,
                            refused_check_specimen = wExams.refused_check_specimen,
                            check_forwarded = wExams.check_forwarded,
                            is_send1 = wExams.is_send1,
                            is_send2 = wExams.is_send2,
                            is_send3 = wExams.is_send3
                        });

                        //lista de perfiles
                        listProfileWorkOrder.Add(new ListProfileWorkOrder
                        {
                            id_work_order_profile = (int)wExams.id_work_order_profile,
                            id_profile = wExams.workOrderProfile.id_profile,
                            name_profile = wExams.workOrderProfile.profile.name,
                            is_urgent = wExams.workOrderProfile.is_urgent,
                            listExam = listExam,
                            name = wExams.workOrderProfile.profile.name
                        });
                    }
                    // examenes individuales
                    else
                    {
                        // New entry for an individual exam: the exam goes into the entry's own
                        // list, and the profile list stays empty.
                        listExamWorkOrder.Add(new ListExamWorkOrder
                        {
                            id_exam = wExams.id_exam,
                            // nombre del examen
                            name = wExams.exam.name,
                            // abreviatura del examen
                            abbreviation = wExams.exam.abbreviation,
                            //muestra del examen
                            check_specimen = wExams.check_specimen,
                            // urgencia del examen
                            is_urgent = wExams.is_urgent,
                            is_critic = wExams.exam.is_critic,
                            is_maquila = valid_maquila == null ? false : true,
                            branch_maquila = valid_maquila == null ? "" : valid_maquila.BranchDestination.name,
                            id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null,
                            id_work_order_exam = wExams.id_work_order_exam,
                            refused_check_specimen = wExams.refused_check_specimen,
                            check_forwarded = wExams.check_forwarded,
                            is_send1 = wExams.is_send1,
                            is_send2 = wExams.is_send2,
                            is_send3 = wExams.is_send3
                        });
                    }

                    // agrega secciones sin ser repetidas
                    if (!listSections.Any(x => x.name_section.ToUpper() == wExams.exam.Section.name.ToUpper()))
                    {
                        // On a new entry the list is empty, so the section is always added here;
                        // the check only matters in the merge branch.
                        listSections.Add(new ListSectionViewModel { name_section = wExams.exam.Section.name });
                    }

                    // The entry stores the same list instances built above, which later rows for
                    // this work order and branch modify through the merge branch.
                    listWorkOrderDay.Add(new ListFilterWorkOrder
                    {
                        nim = wExams.workOrder.nim == "" ? null : wExams.workOrder.nim,
                        admision_date = wExams.workOrder.created_at.Date.ToString("dd/MM/yyyy"),
                        name_patient = wExams.workOrder.patient == null ? "" : wExams.workOrder.patient.name + " " + wExams.workOrder.patient.paternal_surname
                        + " " + wExams.workOrder.patient.maternal_surname,
                        id_brach = id_new_branch,
                        name_branch = branch != null ? branch.name : "",
                        id_work_order = wExams.id_work_order,
                        income_type = wExams.workOrder.IncomeType.name,
                        listExam = listExamWorkOrder,
                        listProfile = listProfileWorkOrder,
                        listSections = listSections,
                        id_status = wExams.workOrder.id_estatus_order,
                        is_micro = wExams.workOrder.is_micro,
                        gender = wExams.workOrder.patient != null ? wExams.workOrder.patient.id_gender.GetValueOrDefault() : 0
                    });
                }
            }

            // A zero id_branch means no branch filter. The comparison uses the resolved branch, so
            // exams sent elsewhere appear under their destination branch rather than the order's
            // own branch.
            if(id_branch != 0)
            {
                // Filtering after grouping removes whole entries only; the exams inside a kept
                // entry are left as they are.
                listWorkOrderDay = listWorkOrderDay.Where(x => x.id_brach == id_branch).ToList();
            }

            // A zero id_estatus_order means no status filter. The status comes from the work
            // order, so every entry of the same order shares it.
            if(id_estatus_order != 0) {
                // Runs after the branch filter, so the status must match among entries that
                // already passed the branch test.
                listWorkOrderDay = listWorkOrderDay.Where(x => x.id_status == id_estatus_order).ToList();
                // An empty result is treated as a conflict only when a status was requested;
                // without a status filter an empty list is returned normally.
                if (listWorkOrderDay.Count == 0)
                {
                    // Raises KernelConflictException; the message says that no work order in the
                    // selection has this status.
                    throw new KernelConflictException($"No se a registrado este estatus en ninguna orden de trabajo seleccionada");
                }
            }

            // Entries keep the order of the first row seen for each work order and branch, which
            // is the newest-first creation order from the query.
            return listWorkOrderDay;
        }
    }
}
