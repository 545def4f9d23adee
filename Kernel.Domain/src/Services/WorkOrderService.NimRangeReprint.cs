/*
 * Builds two work-order views against `_context`. `GetWorkOrdersFromRangeNim` loads one day's exam
 * rows for a branch and keeps orders whose NIM ends in four digits inside a range. It groups the
 * kept rows into one entry per order and effective branch, and each entry holds profile,
 * loose-exam and section lists. `RePrint` turns a user's selection of exams and profiles into exam
 * ids and gets a sticker PDF from `_printTicketService`. It then stores a `PrinterTask` naming
 * that file and notifies the printer API, saving first so the task row exists before the
 * notification goes out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Kernel.Data;
using Kernel.Entities.Configuration;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Microsoft.Extensions.Configuration;
using Kernel.Domain.Interfaces;
using System.Net.Http;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        /// <summary>
        /// Servicio para obtener examenes y perfiles de las órdenes dentro de un rango de números NIM
        /// </summary>
        /// <param name="model">Fecha, sucursal y rango de NIM a buscar.</param>
        public async Task<List<ListFilterWorkOrder>> GetWorkOrdersFromRangeNim(Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderDay.DataFromRangeNim model)
        {
            // Holds the result. The loop below looks entries up by order id and branch id, so each
            // pair appears at most once.
            List<ListFilterWorkOrder> listWorkOrderDay = new List<ListFilterWorkOrder>();

            var init = model.init_range_nim;
            var end = model.end_range_nim;

            // All matching exam rows, with their related profile, order, patient, income type,
            // exam and section, come back in one query. The filter uses only the date part of
            // `created_at` and the order's branch. Entries are therefore appended in order of
            // descending creation time, though rows sharing a timestamp have no fixed order among
            // themselves.
            List<WorkOrderExam> ordenes = await _context.WorkOrderExam
                                        .Include(x => x.workOrderProfile)
                                            .ThenInclude(x => x.profile)
                                        .Include(x => x.workOrder)
                                            .ThenInclude(x => x.patient)
                                        .Include(x => x.workOrder)
                                            .ThenInclude(x => x.IncomeType)
                                        .Include(x => x.exam)
                                            .ThenInclude(x => x.Section)
                                        .OrderByDescending(x => x.workOrder.created_at)
                                        .Where(x => x.workOrder != null && x.workOrder.created_at.Date == model.date_range_nim.Date && x.workOrder.id_branch == model.branch_range_nim).ToListAsync();

            foreach (var wExams in ordenes)
            {
                var nim = wExams.workOrder.nim;

                // The range test needs a four-character suffix, so orders with no NIM or a shorter
                // one are skipped rather than failing in `Substring`.
                if (string.IsNullOrEmpty(nim) || nim.Length < 4)
                {
                    continue;
                }

                var n = nim.Length;
                // Only the last four characters are parsed: a NIM of "AB0137" gives "0137", which
                // gives 137. A suffix that is not a number throws `FormatException`, which aborts
                // the whole call instead of skipping the row.
                var nim_number = Convert.ToInt32(wExams.workOrder.nim.Substring(n - 4, 4));

                // An order is kept when its suffix lies in the closed range from init to end. The
                // two halves together accept init <= n <= end. With init 5 and end 10, suffixes 5
                // through 10 pass. If init equals end only that number passes; if init is greater
                // than end nothing is returned.
                if ((nim_number >= init && nim_number < end) || (nim_number <= end && nim_number >= init))
                {
                    // These lists are replaced in both branches below before use.
                    List<ListProfileWorkOrder> listProfileWorkOrders = new List<ListProfileWorkOrder>();
                    List<ListExamWorkOrder> listExamWorkOrders = new List<ListExamWorkOrder>();
                    List<ListSectionViewModel> listSectionViewModels = new List<ListSectionViewModel>();

                    int id_exam = wExams.id_exam;
                    // By default the row belongs to the order's own branch.
                    int id_new_branch = wExams.workOrder.id_branch;

                    // This lookup runs as one query per kept row. It checks whether this exam is
                    // outsourced from the order's branch, and if several rows match, the first one
                    // returned is used.
                    var valid_maquila = await _context.ExamBranchesMaquila
                    .Include(x => x.BranchDestination)
                    .Where(x => x.id_branch_origin == wExams.workOrder.id_branch && x.id_exam == id_exam).FirstOrDefaultAsync();

                    if (valid_maquila != null)
                    {
                        // An outsourced exam is grouped under the destination branch. Take order 7
                        // at branch 1 with exam A kept locally and exam B sent to branch 3: it
                        // yields two entries, (7, 1) and (7, 3), each with its own exams.
                        id_new_branch = valid_maquila.id_branch_destination;
                    }

                    // Earlier rows of the same order and branch are merged into the entry already
                    // built for them, rather than creating a second one.
                    var valid_work_order = listWorkOrderDay.Where(x => x.id_work_order == wExams.workOrder.id_work_order && x.id_brach == id_new_branch).FirstOrDefault();

                    // Only a newly built entry uses this value, for its branch name. A missing
                    // branch yields an empty name.
                    var branch = await _context.Branch.Where(x => x.id_branch == id_new_branch).FirstOrDefaultAsync();

                    if (valid_work_order != null)
                    {
                        // These are the same list instances as in the entry. The Adds below then
                        // update that entry in place, with no re-insertion.
                        listProfileWorkOrders = valid_work_order.listProfile;
                        listExamWorkOrders = valid_work_order.listExam;
                        listSectionViewModels = valid_work_order.listSections;

                        // Rows with a profile id go under that profile. Rows without one go to the
                        // entry's loose exam list.
                        if (wExams.id_work_order_profile != null)
                        {
                            // The first row of a profile creates the profile with that exam, and
                            // later rows of the same profile are appended to its exam list.
                            var perfil_valid = listProfileWorkOrders.Where(x => x.id_work_order_profile == wExams.id_work_order_profile).FirstOrDefault();

                            if (perfil_valid != null)
                            {
                                var examenes = perfil_valid.listExam;

                                examenes.Add(new ListExamWorkOrder
                                {
                                    id_exam = wExams.id_exam,
                                    name = wExams.exam.name,
                                    abbreviation = wExams.exam.abbreviation,
                                    check_specimen = wExams.check_specimen,
                                    is_urgent = wExams.is_urgent,
                                    is_critic = wExams.exam.is_critic,
                                    is_maquila = valid_maquila != null ? true : false,
                                    branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                                    id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null
                                });
                            }
                            else
                            {
                                // The `(int)` cast relies on the null check above. The name comes
                                // from the profile navigation loaded by the query's `Include`.
                                listProfileWorkOrders.Add(new ListProfileWorkOrder
                                {
                                    id_work_order_profile = (int)wExams.id_work_order_profile,
                                    id_profile = wExams.workOrderProfile.id_profile,
                                    name_profile = wExams.workOrderProfile.profile.name,
                                    is_urgent = wExams.workOrderProfile.is_urgent,
                                    listExam = new List<ListExamWorkOrder>
                                    {
                                        new ListExamWorkOrder
                                        {
                                            id_exam = wExams.id_exam,
                                            name = wExams.exam.name,
                                            abbreviation = wExams.exam.abbreviation,
                                            check_specimen = wExams.check_specimen,
                                            is_urgent = wExams.is_urgent,
                                            is_critic = wExams.exam.is_critic,
                                            is_maquila = valid_maquila != null ? true : false,
                                            branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                                            id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null
                                        }
                                    }
                                });
                            }
                        }
                        else
                        {
                            // The exam is added with the same fields as in the profile case. The
                            // outsourcing fields show whether it is outsourced and, if so, the
                            // destination's name and id.
                            listExamWorkOrders.Add(new ListExamWorkOrder
                            {
                                id_exam = wExams.id_exam,
                                name = wExams.exam.name,
                                abbreviation = wExams.exam.abbreviation,
                                check_specimen = wExams.check_specimen,
                                is_urgent = wExams.is_urgent,
                                is_critic = wExams.exam.is_critic,
                                is_maquila = valid_maquila != null ? true : false,
                                branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                                id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null
                            });
                        }

                        // Section names are compared after `ToUpper`, so names differing only in
                        // case count as one section. The first spelling seen is the one kept.
                        var valid_section = listSectionViewModels
                        .Any(x => x.name_section.ToUpper() == wExams.exam.Section.name.ToUpper());

                        if (valid_section == false)
                        {
                            listSectionViewModels.Add(new ListSectionViewModel
                            {
                                name_section = wExams.exam.Section.name
                            });
                        }
                    }
                    else
                    {
                        // A new entry gets its own lists, which later rows of the same order and
                        // branch reach through `valid_work_order`.
                        listProfileWorkOrders = new List<ListProfileWorkOrder>();
                        listExamWorkOrders = new List<ListExamWorkOrder>();
                        listSectionViewModels = new List<ListSectionViewModel>();

                        if (wExams.id_work_order_profile != null)
                        {
                            // A profile row starts the entry with that profile holding this single
                            // exam.
                            List<ListExamWorkOrder> list_examenes = new List<ListExamWorkOrder>();

                            list_examenes.Add(new ListExamWorkOrder
                            {
                                id_exam = wExams.id_exam,
                                name = wExams.exam.name,
                                abbreviation = wExams.exam.abbreviation,
                                check_specimen = wExams.check_specimen,
                                is_urgent = wExams.is_urgent,
                                is_critic = wExams.exam.is_critic,
                                is_maquila = valid_maquila != null ? true : false,
                                branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                                id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null
                            });

                            listProfileWorkOrders.Add(new ListProfileWorkOrder
                            {
                                id_work_order_profile = (int)wExams.id_work_order_profile,
                                id_profile = wExams.workOrderProfile.id_profile,
                                name_profile = wExams.workOrderProfile.profile.name,
                                is_urgent = wExams.workOrderProfile.is_urgent,
                                listExam = list_examenes
                            });
                        }
                        else
                        {
                            listExamWorkOrders.Add(new ListExamWorkOrder
                            {
                                id_exam = wExams.id_exam,
                                name = wExams.exam.name,
                                abbreviation = wExams.exam.abbreviation,
                                check_specimen = wExams.check_specimen,
                                is_urgent = wExams.is_urgent,
                                is_critic = wExams.exam.is_critic,
                                is_maquila = valid_maquila != null ? true : false,
                                branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                                id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null
                            });
                        }

                        // The list here was just created and is still empty, so the row's section
                        // is always added as the entry's first section.
                        var valid_section = listSectionViewModels
                        .Any(x => x.name_section.ToUpper() == wExams.exam.Section.name.ToUpper());

                        if (valid_section == false)
                        {
                            listSectionViewModels.Add(new ListSectionViewModel
                            {
                                name_section = wExams.exam.Section.name
                            });
                        }

                        // An entry is built from the first row of its order and branch. Its branch
                        // id and branch name reflect the outsourcing of that row's exam.
                        var _work_order_CU = new ListFilterWorkOrder
                        {
                            nim = wExams.workOrder.nim == "" ? null : wExams.workOrder.nim,
                            admision_date = wExams.workOrder.created_at.Date.ToString("dd/MM/yyyy"),
                            name_patient = wExams.workOrder.patient.name + " " + wExams.workOrder.patient.paternal_surname + " " + wExams.workOrder.patient.maternal_surname,
                            id_brach = id_new_branch,
                            name_branch = branch != null ? branch.name : "",
                            id_work_order = wExams.id_work_order,
                            income_type = wExams.workOrder.IncomeType.name,
                            listExam = listExamWorkOrders,
                            listProfile = listProfileWorkOrders,
                            listSections = listSectionViewModels
                        };

                        // After this `Add`, later rows change the entry only through the shared
                        // list instances.
                        listWorkOrderDay.Add(_work_order_CU);
                    }
                }
            }

            // If no order matches the date, branch or range, the result is an empty list.
            return listWorkOrderDay;
        }

        /// <summary>
        /// Servicio para re-imprimir etiquetas
        /// </summary>
        /// <param name="id_work_order">Identificador de la orden.</param>
        /// <param name="id_printer_point">Identificador de la impresora a donde se enviará la impresión.</param>
        /// <param name="list_examprofile">Lista de examenes dependiendo de la selección del usuario.</param>
        public async Task<string> RePrint(int id_work_order, int id_printer_point, List<ExamProfileViewModel> list_examprofile)
        {
            // If the order id does not exist, `workOrder` is null and the next line throws
            // `NullReferenceException`.
            WorkOrder workOrder = await _context.WorkOrder.Where(x => x.id_work_order == id_work_order).FirstOrDefaultAsync();
            List<int> examenes = new List<int>();

            Branch branch = await _context.Branch.Where(x => x.id_branch == workOrder.id_branch).FirstOrDefaultAsync();

            Patient patient = await _context.Patients
                                            .Include(x => x.Gender)
                                            .Where(x => x.id_patient == workOrder.id_patient)
                                            .FirstOrDefaultAsync();

            // Each selected item is treated as a single exam only when `type` is exactly "exam".
            // Any other value is taken as a profile id and expanded into its exams.
            foreach (var item in list_examprofile)
            {
                if (item.type == "exam")
                {
                    examenes.Add(item.id);
                }
                else
                {
                    // One query runs per selected profile. An unknown profile id leaves `profile`
                    // null, and the loop below then throws.
                    Profile profile = await _context.Profiles
                                            .Include(x => x.ProfileExams)
                                            .Where(x => x.id_profile == item.id)
                                            .FirstOrDefaultAsync();

                    foreach (var x in profile.ProfileExams)
                    {
                        examenes.Add(x.id_exam);
                    }
                }
            }

            // `Distinct` drops repeated ids. Selecting exam 5 directly plus a profile with exams 5
            // and 6 gives [5, 6]. The returned file name is both stored on the task and returned
            // to the caller.
            string name_pdf = await _printTicketService.printStickers(workOrder.id_work_order, examenes.Distinct().ToList(), false);

            // The task starts with `printed_at` null. It links the printer point to the generated
            // file.
            PrinterTask _printerTask = new PrinterTask
            {
                id_printer_point = id_printer_point,
                printed_at = null,
                filename = name_pdf
            };

            _context.PrinterTasks.Add(_printerTask);
            // The task is saved before the notification below. A failed notification then still
            // leaves the task stored.
            await _context.SaveChangesAsync();

            try
            {
                // A new `HttpClient` is created for each call. The GET goes to the configured
                // `Server:PrinterAPI` base address followed by the notification path and the
                // printer point id.
                var httpClient = new HttpClient();
                // Only exceptions are handled. An error status code in the response is not
                // checked, so it passes without notice.
                await httpClient.GetAsync(_config["Server:PrinterAPI"] + "/remote/Notification/PrintAlert/" + id_printer_point.ToString());
            }
            catch (Exception ex)
            {
                // A notification failure is written to the console and not rethrown, so the caller
                // still receives the file name.
                Console.WriteLine(ex.ToString());
            }

            // The file name is returned whether or not the printer API was reached.
            return name_pdf;
        }
    }
}
