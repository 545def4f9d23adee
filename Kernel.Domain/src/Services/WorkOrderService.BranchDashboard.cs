/*
 * Builds a branch dashboard. It counts today's work orders for a branch and loads an order list
 * chosen by the filters. Each order in that list gets its profiles, exams, section names, invoice
 * data and status-log users, and the dashboard also gets a monthly order count and spreadsheet
 * rows. Get_Dashboard runs its queries on _context in a fixed order: every lookup after the list
 * query is keyed by ids taken from lWorker, so lWorker must be final before those lookups start.
 * The lookups load in bulk, are matched to each order in memory, and are copied into new rows that
 * fill one WorkOrderDashboard. Pending orders come from status-10 logs, and they replace or extend
 * the list when no search values are given.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Microsoft.AspNetCore.Http;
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
        /// Returns one WorkOrderDashboard for the branch whose id is id_commercial_line. nim,
        /// date_from and date_to choose which orders are listed, and status_work_order, id_user and
        /// id_company narrow that list further. is_pending matters only when there is no search
        /// text, no date, no status filter and no user filter, and then only whether it is null.
        /// The counters filled first always cover today's orders of the branch, whatever the
        /// filters.
        /// </summary>
        public async Task<WorkOrderDashboard> Get_Dashboard(
            int id_commercial_line,
            string nim,
            string date_from,
            string date_to,
            int? status_work_order,
            int? id_user,
            int? id_company,
            bool? is_pending)
        {
            // Filled in stages: today's counters, then the detail rows, then the monthly count and
            // finally the spreadsheet list.
            WorkOrderDashboard result = new WorkOrderDashboard();
            var work_orders = new List<WorkOrder>();
            // lWorker holds the rows chosen by the filters. Every later lookup is keyed by its
            // ids, and lista receives the final rows built from it, one per lWorker row.
            var lWorker = new List<WorkOrderDetailPatient>();
            var masterData = new List<WorkOrder>();

            var lista_excel = new List<Lista_Excel>();
            var lista = new List<WorkOrderDetailPatient>();
            var lista_secciones = new List<ListSectionViewModel>();

            // Today's date as text. DateTime.Parse(hoy) turns it back into local midnight today,
            // which marks the start of 'today' in the date filters below.
            string hoy = DateTime.Now.ToString("yyyy-MM-dd");
            // Counters for the summary block. They are filled only from the first query and ignore
            // every filter argument.
            int total_Exam = 0, total_Typeprofile = 0, total_PatienCompany = 0, total_Patient = 0;

            // Never reassigned in this method, so every row built here carries idpay 0.
            int idPayMethod = 0;

            #region Datos generales dee carfgas de trabajo
            // Today's orders of the branch, from local midnight up to the current moment. Exams
            // and profiles are loaded with them so that their counts can be read in memory.
            work_orders = await _context.WorkOrder
                                        .Include(i => i.WorkOrderExams)
                                        .ThenInclude(i => i.exam)
                                       .Include(i => i.WorkOrderProfiles)
                                        .ThenInclude(i => i.profile)
                                        .Include(a => a.patient)
                                        .Include(a => a.branch)
                                        .Include(x => x.IncomeType)
                                        .Where(a => a.id_branch == id_commercial_line)
                                        .Where(x => x.created_at >= DateTime.Parse(hoy) && x.created_at <= DateTime.Now)
                                        .OrderByDescending(x => x.created_at)
                                        .ToListAsync();

            // An order counts its exams if it has any, otherwise its profiles, so an order with
            // both adds only its exam count. Example: one order with 3 exams and 2 profiles plus
            // one order with no exams and 2 profiles gives total_Exam 3, total_Typeprofile 2 and
            // total_ExamAndPerfil 5.
            foreach (var wo in work_orders)
            {
                if (wo.WorkOrderExams.Count > 0)
                {
                    total_Exam += wo.WorkOrderExams.Count;
                }
                else if (wo.WorkOrderProfiles.Count > 0)
                {
                    total_Typeprofile += wo.WorkOrderProfiles.Count;
                }

                // Orders without a company count as patient orders and the rest as company orders,
                // so total_Patient plus total_PatienCompany always equals total_Work_Orders.
                if (wo.id_company == null)
                {
                    total_Patient++;
                }
                else
                {
                    total_PatienCompany++;
                }
            }

            result.total_Work_Orders = work_orders.Count;
            result.total_ExamAndPerfil = total_Typeprofile + total_Exam;
            result.total_PatienCompany = total_PatienCompany;
            result.total_Patient = total_Patient;
            #endregion

            #region Busqueda lista de datos generales primer grafica de barras
            // Builds the list query for the branch. It is not run until ToListAsync after the
            // second projection, so the optional Where calls added below become part of the same
            // database query. A non-null nim matches the order number or the full patient name,
            // ignoring case, and the dates are then ignored. With no nim and both dates null it
            // lists orders created today; otherwise it lists created dates from date_from to
            // date_to inclusive. The projection drops a maternal surname stored as the text
            // "NULL", and it maps every gender id other than 1 to 2.
            var query = _context.WorkOrder
                .Include(i => i.patient)
                .Include(a => a.branch)
                .Include(x => x.IncomeType)
                .Include(x => x.company)
                .Where(x => x.id_branch == id_commercial_line)
                .OrderByDescending(a => a.created_at)
                .Where(x => nim != null ? x.nim.ToUpper().Contains(nim.ToUpper()) ||
                                          (x.patient.name + " " + x.patient.paternal_surname + " " + x.patient.maternal_surname)
                                          .ToUpper().Contains(nim.ToUpper()) : date_from == null && date_to == null ? (x.created_at.Date >= DateTime.Parse(hoy).Date && x.created_at.Date <= DateTime.Now.Date) : (x.created_at.Date >= DateTime.Parse(date_from).Date && x.created_at.Date <= DateTime.Parse(date_to).Date))
                .Select(x => new WorkOrderDetailPatient
                {
                    nim = x.nim == "" ? null : x.nim,
                    name_patient = x.patient.name + " " + x.patient.paternal_surname + " " + (x.patient.maternal_surname != "NULL" && x.patient.maternal_surname != null ? x.patient.maternal_surname : ""),
                    name_branch = x.branch.name,
                    membership = x.patient.membership == "" ? null : x.patient.membership,
                    id_work_order = x.id_work_order,
                    id_patient = x.patient.id_patient,
                    id_estatus_order = x.id_estatus_order,
                    gender = x.patient.id_gender == 1 ? 1 : 2,
                    is_parcial = x.results_partial,
                    fechAndDate = x.created_at.Date.ToString("dd/MM/yyyy"),
                    paid = x.paid,
                    id_company = x.id_company,
                    name_company = x.company.name,
                    id_user = x.id_user,
                    filterPending = x.created_at.Date.ToString("dd/MM/yyyy"),
                    dateFech = x.created_at.ToString("hh:mm tt"),
                    send_doctor1 = x.send_doctor,
                    send_patient1 = x.send_email,
                    is_invoiced = x.is_invoiced
                })
                .AsQueryable();

            // The status, user and company filters are each skipped when their argument is null.
            // When present, they are combined by AND with the search or date condition above.
            if (status_work_order != null)
            {
                query = query.Where(x => x.id_estatus_order == status_work_order);
            }

            if (id_user != null)
            {
                query = query.Where(x => x.id_user == id_user);
            }

            if (id_company != null)
            {
                query = query.Where(x => x.id_company == id_company);
            }


            // Runs the combined query. The second projection copies the row shape of the first one
            // and sets idpay from idPayMethod.
            lWorker = await query.Select(x => new WorkOrderDetailPatient
            {
                nim = x.nim == "" ? null : x.nim,
                name_patient = x.name_patient,
                name_branch = x.name_branch,
                membership = x.membership,
                id_work_order = x.id_work_order,
                id_patient = x.id_patient,
                id_estatus_order = x.id_estatus_order,
                gender = x.gender,
                is_parcial = x.is_parcial,
                fechAndDate = x.fechAndDate,
                paid = x.paid,
                id_company = x.id_company,
                name_company = x.name_company,
                idpay = idPayMethod,
                send_doctor = x.send_doctor,
                idCompany = x.idCompany,
                dateFech = x.dateFech,
                send_doctor1 = x.send_doctor1,
                send_patient1 = x.send_patient1,
                is_invoiced = x.is_invoiced

            })
            .ToListAsync();

            // Pending orders are merged in only for the default view: no search text, no dates, no
            // status and no user filter. id_company is not part of this test, so pending rows are
            // still added when a company filter is set, and they are not filtered by company.
            if (string.IsNullOrEmpty(nim) && string.IsNullOrEmpty(date_from) && string.IsNullOrEmpty(date_to) && status_work_order == null && id_user == null)
            {
                // Any non-null is_pending, true or false, shows only the pending orders. A null
                // is_pending appends them to today's list instead.
                if (is_pending != null)
                {

                    // Pending here means a status-10 log written today for an order created on
                    // another day. There is one row per log, so an order with two such logs today
                    // appears twice. Only orders of this branch are included.
                    var work_order_logs = await _context.Work_Order_Logs
                                                        .Include(x => x.WorkOrder)
                                                        .ThenInclude(x => x.patient)
                                                        .ThenInclude(x => x.Gender)
                                                        .Include(x => x.WorkOrder)
                                                        .ThenInclude(x => x.company)
                                                        .Include(x => x.WorkOrder)
                                                        .ThenInclude(x => x.branch)
                                                        .Where(x => x.id_estatus == 10 && x.created_at.Date == DateTime.Parse(hoy).Date)
                                                        .Where(x => x.WorkOrder.created_at.Date != DateTime.Parse(hoy).Date)
                                                        .Where(x => x.WorkOrder.id_branch == id_commercial_line)
                                                        .ToListAsync();

                    // Agregar Workorder pending
                    var list_wo_logs = new List<WorkOrderDetailPatient>();
                    // Each log becomes one row built directly from its work order. These rows keep
                    // the raw gender id, which is 0 when the id is null and 1 when the order has
                    // no patient, and they set validF, which the main list rows leave unset.
                    foreach (var items in work_order_logs)
                    {
                        list_wo_logs.Add(new WorkOrderDetailPatient
                        {
                            nim = items.WorkOrder.nim == "" ? null : items.WorkOrder.nim,
                            name_patient = (items.WorkOrder.id_patient != null ? items.WorkOrder.patient.name + " " + items.WorkOrder.patient.paternal_surname + " " + (items.WorkOrder.patient.maternal_surname != "NULL" && items.WorkOrder.patient.maternal_surname != null ? items.WorkOrder.patient.maternal_surname : "") : ""),
                            name_branch = items.WorkOrder.branch.name,
                            membership = (items.WorkOrder.id_patient != null ? (items.WorkOrder.patient.membership == "" ? null : items.WorkOrder.patient.membership) : null),
                            id_work_order = items.id_work_order,
                            id_patient = items.WorkOrder.id_patient,
                            id_estatus_order = items.WorkOrder.id_estatus_order,
                            gender = (items.WorkOrder.patient != null) ? items.WorkOrder.patient.id_gender.GetValueOrDefault() : 1,
                            is_parcial = items.WorkOrder.results_partial,
                            fechAndDate = items.WorkOrder.created_at.ToString("dd/MM/yyyy"),
                            paid = items.WorkOrder.paid,
                            id_company = items.WorkOrder.id_company,
                            name_company = (items.WorkOrder.id_company != null ? items.WorkOrder.company.name : ""),
                            id_user = items.WorkOrder.id_user,
                            idpay = idPayMethod,
                            send_doctor = items.WorkOrder.send_doctor,
                            idCompany = items.WorkOrder.id_company,
                            validF = items.WorkOrder.created_at.ToString("dd/MM/yyyy"),
                            dateFech = items.WorkOrder.created_at.ToString("hh:mm tt"),
                            send_doctor1 = items.WorkOrder.send_doctor,
                            send_patient1 = items.WorkOrder.send_email,
                            is_invoiced = items.WorkOrder.is_invoiced
                        });

                        // The assignment sits inside the loop. When no pending logs are found,
                        // lWorker therefore keeps the filtered list of today's orders instead of
                        // becoming empty.
                        lWorker = list_wo_logs;
                    }
                }
                else
                {
                    /*
                     * Se agregan workorders pendientes
                    */
                    var work_order_logs2 = await _context.Work_Order_Logs
                                                          .Include(x => x.WorkOrder)
                                                          .ThenInclude(x => x.patient)
                                                          .ThenInclude(x => x.Gender)
                                                          .Include(x => x.WorkOrder)
                                                          .ThenInclude(x => x.company)
                                                          .Include(x => x.WorkOrder)
                                                          .ThenInclude(x => x.branch)
                                                          .Where(x => x.id_estatus == 10 && x.created_at.Date == DateTime.Parse(hoy).Date)
                                                          .Where(x => x.WorkOrder.created_at.Date != DateTime.Parse(hoy).Date)
                                                          .Where(x => x.WorkOrder.id_branch == id_commercial_line)
                                                          .ToListAsync();

                    // Same query and row shape as the is_pending branch. Today's orders are
                    // created today and these orders on another day, so the two parts never share
                    // an order, though one order can still appear once per log.
                    var lWorker2 = new List<WorkOrderDetailPatient>();
                    foreach (var items in work_order_logs2)
                    {
                        lWorker2.Add(new WorkOrderDetailPatient
                        {
                            nim = items.WorkOrder.nim == "" ? null : items.WorkOrder.nim,
                            name_patient = (items.WorkOrder.id_patient != null ? items.WorkOrder.patient.name + " " + items.WorkOrder.patient.paternal_surname + " " + (items.WorkOrder.patient.maternal_surname != "NULL" && items.WorkOrder.patient.maternal_surname != null ? items.WorkOrder.patient.maternal_surname : "") : ""),
                            name_branch = items.WorkOrder.branch.name,
                            membership = (items.WorkOrder.id_patient != null ? (items.WorkOrder.patient.membership == "" ? null : items.WorkOrder.patient.membership) : null),
                            id_work_order = items.id_work_order,
                            id_patient = items.WorkOrder.id_patient,
                            id_estatus_order = items.WorkOrder.id_estatus_order,
                            gender = (items.WorkOrder.patient != null) ? items.WorkOrder.patient.id_gender.GetValueOrDefault() : 1,
                            is_parcial = items.WorkOrder.results_partial,
                            fechAndDate = items.WorkOrder.created_at.ToString("dd/MM/yyyy"),
                            paid = items.WorkOrder.paid,
                            id_company = items.WorkOrder.id_company,
                            name_company = (items.WorkOrder.id_company != null ? items.WorkOrder.company.name : ""),
                            id_user = items.WorkOrder.id_user,
                            idpay = idPayMethod,
                            send_doctor = items.WorkOrder.send_doctor,
                            idCompany = items.WorkOrder.id_company,
                            validF = items.WorkOrder.created_at.ToString("dd/MM/yyyy"),
                            dateFech = items.WorkOrder.created_at.ToString("hh:mm tt"),
                            send_doctor1 = items.WorkOrder.send_doctor,
                            send_patient1 = items.WorkOrder.send_email,
                            is_invoiced = items.WorkOrder.is_invoiced
                        });
                    }

                    // The pending rows are appended, so they come after today's rows in the list
                    // and in the result.
                    lWorker.AddRange(lWorker2);
                }
            }
            #endregion

            //Informacion para lista de trabajo
            var ids_work_orders = lWorker.Select(x => x.id_work_order).ToList();

            // Profiles of every listed order, fetched in one query and matched to their orders in
            // memory by id_work_order. Repeated ids from repeated pending rows do not change what
            // this query returns.
            List<ListProfileWorkOrder> List_Profiles =
                await _context.WorkOrderProfile
                                            .Where(p => ids_work_orders.Contains(p.id_work_order))
                                            .Include(p => p.profile)
                                            .Select(p => new ListProfileWorkOrder
                                            {
                                                id_work_order = p.id_work_order,
                                                id_profile = p.id_profile,
                                                name_profile = p.profile.name,
                                                id_work_order_profile = p.id_work_order_profile,
                                                is_urgent = p.is_urgent
                                            })
                                            .ToListAsync();

            // Keys for the two profile-exam lookups below.
            var ids_work_order_profiles = List_Profiles.Select(x => x.id_work_order_profile).ToList();

            // Non-cancelled exams that belong to any of those profiles. The ?? 0 lets the nullable
            // profile column be compared with the int id list by mapping a null profile id to 0.
            List<ListExamWorkOrder> List_ExamsWorker = await _context.WorkOrderExam
                                                                     .Include(pe => pe.exam)
                                                                     .Where(pe => ids_work_order_profiles.Contains(pe.id_work_order_profile ?? 0) && pe.id_estatus_exam != (int)EnumStatusExams.cancelado)
                                                                     .Select(pe => new ListExamWorkOrder
                                                                     {
                                                                         id_work_order_profile = pe.id_work_order_profile,
                                                                         id_exam = pe.exam.id_exam,
                                                                         id_work_order_exam = pe.id_work_order_exam,
                                                                         name = pe.exam.name,
                                                                         check_specimen = pe.check_specimen,
                                                                         refused_check_specimen = pe.refused_check_specimen,
                                                                         check_forwarded = pe.check_forwarded,
                                                                         is_send1 = pe.is_send1,
                                                                         is_send2 = pe.is_send2,
                                                                         is_send3 = pe.is_send3
                                                                     })
                                                                     .ToListAsync();

            // Exam ids of those rows, used to load the full WorkOrderExam entities for the same
            // exams.
            var ids_exams_workExams = List_ExamsWorker.Select(x => x.id_exam).ToList();

            // Full entity rows for the same exams and profiles, again without cancelled ones. The
            // loop below reads check_specimen from them for each profile exam.
            var List_WorkOrderExams = await _context.WorkOrderExam
                                                    .Include(x => x.exam)
                                                    .Where(x => ids_exams_workExams.Contains(x.id_exam) && x.id_estatus_exam != (int)EnumStatusExams.cancelado && ids_work_order_profiles.Contains(x.id_work_order_profile ?? 0))
                                                    .ToListAsync();

            // Exams ordered on their own, outside any profile, for the listed orders. Unlike the
            // profile exams, these also carry the abbreviation, the urgent flag and the exam's
            // critical flag.
            var List_Exams =
                await _context.WorkOrderExam
                                            .Where(e => ids_work_orders.Contains(e.id_work_order) &&
                                                        e.id_work_order_profile == null &&
                                                        e.id_estatus_exam != (int)EnumStatusExams.cancelado)
                                            .Include(e => e.exam)
                                            .Select(e => new ListExamWorkOrder
                                            {
                                                id_work_order = e.id_work_order,
                                                id_work_order_profile = null,
                                                id_exam = e.exam.id_exam,
                                                name = e.exam.name,
                                                abbreviation = e.exam.abbreviation,
                                                check_specimen = e.check_specimen,
                                                is_urgent = e.is_urgent,
                                                is_critic = e.exam.is_critic,
                                                refused_check_specimen = e.refused_check_specimen,
                                                id_work_order_exam = e.id_work_order_exam,
                                                check_forwarded = e.check_forwarded,
                                                is_send1 = e.is_send1,
                                                is_send2 = e.is_send2,
                                                is_send3 = e.is_send3
                                            })
                                            .ToListAsync();

            // Distinct exam ids from the profiles' exams. These are used to look up the
            // section names shown on the dashboard.
            var ids_exams_secciones = List_ExamsWorker
                                        .Select(y => y.id_exam)
                                        .Distinct()
                                        .ToList();

            // Section name for each exam that sits in a profile. Standalone exams are not looked
            // up here, so their sections never reach lista_secciones.
            var name_section =
                await _context.Exams
                                            .Where(e => ids_exams_secciones.Contains(e.id_exam))
                                            .Include(e => e.Section)
                                            .Select(e => new ListSectionViewModel
                                            {
                                                id_exam = e.id_exam,
                                                name_section = e.Section.name,
                                            })
                                            .ToListAsync();

            // Patient ids of the listed rows, each once. An order without a patient adds a null
            // id.
            var ids_pacientes = lWorker.Select(x => x.id_patient).Distinct().ToList();

            // Invoice lines that tie one of these patients to one of these orders. The loop below
            // matches them to each order by patient id and order id.
            var pagoCaja =
                await _context.InvoiceDetails
                                            .Include(x => x.Invoices)
                                            .Where(x => ids_pacientes.Contains(x.Invoices.id_patient) && ids_work_orders.Contains(x.id_work_order))
                                            .ToListAsync();

            // Holds every Work_Order_Logs row of the listed orders, not invoice data. The loop
            // reads delivery and completion entries from it.
            var List_Invoice_Details = await _context.Work_Order_Logs
                                                          .Where(x => ids_work_orders.Contains(x.id_work_order))
                                                          .ToListAsync();

            // The authors of those logs, loaded once so that each log can be given a user name in
            // memory.
            var ids_users = List_Invoice_Details.Select(x => x.id_user).Distinct().ToList();

            var userName = await _context.Users
                                         .Where(x => ids_users.Contains(x.id_user))
                                         .ToListAsync();


            // Company ids of the rows that have one, used for the company invoice lookup.
            var ids_companies = lWorker.Where(x => x.id_company.HasValue)
                                            .Select(x => x.id_company)
                                            .ToList();

            // Invoice lines issued to one of these companies for one of these orders.
            var invoiceCompany = await _context.InvoiceDetails
                                                .Include(x => x.Invoices)
                                                .Where(x => ids_companies.Contains(x.Invoices.id_company) && ids_work_orders.Contains(x.id_work_order))
                                                .ToListAsync();

            // Builds one output row per lWorker row, in list order, attaching profiles, exams,
            // sections, invoice fields and log users. Repeated pending rows for one order give
            // repeated output rows.
            foreach (var item in lWorker)
            {
                int id_workOrder = item.id_work_order;

                // Profiles of this order, sorted by profile id.
                item.listProfileWorkOrders = List_Profiles.OrderBy(p => p.id_profile).Where(p => p.id_work_order == id_workOrder).ToList();

                if (item != null)
                {
                    foreach (var profileWork in item.listProfileWorkOrders)
                    {

                        // Exams of this profile from the bulk list, matched by the work order
                        // profile id.
                        var listAux = List_ExamsWorker.Where(pe => pe.id_work_order_profile == profileWork.id_work_order_profile && pe.id_estatus_exam != (int)EnumStatusExams.cancelado)
                                                                    .ToList();

                        if (listAux != null)
                        {
                            foreach (var exp in listAux)
                            {
                                //obtenemos el check de toma de muestra
                                var list2 = List_WorkOrderExams.Where(x => x.id_exam == exp.id_exam && x.id_estatus_exam != (int)EnumStatusExams.cancelado && x.id_work_order_profile == profileWork.id_work_order_profile).FirstOrDefault();

                                if (list2 != null)
                                {
                                    // check_specimen takes the value of the first full entity row
                                    // with the same exam and profile. When no row matches, the
                                    // projected value stays.
                                    exp.check_specimen = list2.check_specimen;
                                }

                            }

                            // Attached even when the list is empty, so every profile row has an
                            // exam list.
                            profileWork.listExam = listAux;
                        }
                    }
                }


                // Standalone exams of this order, sorted by exam name.
                item.listExam = List_Exams.OrderBy(e => e.name).Where(e => (e.id_work_order == id_workOrder) && (e.id_work_order_profile == null) && (e.id_estatus_exam != (int)EnumStatusExams.cancelado)).ToList();

                // These values start empty for each order. Empty strings and false mean that no
                // invoice or no matching log was found.
                var valid_invoice = false;

                string UUID = "", email = "", userDeliver = "", fechAndHourDeliver = "", userSend = "", fechAndHourSend = "", userSend2 = "", fechAndHourSend2 = "";

                bool deliver = false, send = false, send2 = false;

                if (item.listProfileWorkOrders != null)
                {
                    foreach (var profileWork in item.listProfileWorkOrders)
                    {
                        var exam = profileWork.listExam;

                        if (exam != null)
                        {
                            foreach (var ex in exam)
                            {
                                var idExam = ex.id_exam;
                                // Sections of this profile exam, found by exam id in the lookup
                                // loaded before the loop.
                                var resSection = name_section.Where(e => e.id_exam == idExam).ToList();

                                if (resSection != null)
                                {
                                    foreach (var section in resSection)
                                    {
                                        // A section name is added once across all orders. The
                                        // comparison ignores case, so 'Quimica' and 'QUIMICA' give
                                        // one entry, spelled as it was first seen.
                                        if (!lista_secciones.Any(s => s.name_section.ToUpper() == section.name_section.ToUpper()))
                                        {
                                            lista_secciones.Add(new ListSectionViewModel
                                            {
                                                name_section = section.name_section
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Orders with a patient use the patient invoices and the status logs. Otherwise
                // the company invoices are used, and the delivery and send fields stay empty. An
                // order with both a patient and a company is checked only against the patient
                // invoices.
                if (item.id_patient != null)
                {
                    var list = pagoCaja.Where(x => x.Invoices.id_patient == item.id_patient && x.id_work_order == id_workOrder).ToList();

                    if (list.Count() > 0)
                    {
                        valid_invoice = true;

                        foreach (var items in list)
                        {
                            // UUID and email come from the first invoice line. UUID moves on to a
                            // later line only while it is still the empty string.
                            if (UUID == "")
                            {
                                UUID = items.Invoices.UUID;
                            }

                            // email records the first line's send flag as "1" or "0". Later lines
                            // leave it unchanged.
                            if (email == "")
                            {
                                if (items.Invoices.is_send_invoice == true)
                                {
                                    email = "1";
                                }
                                else
                                {
                                    email = "0";
                                }
                            }

                        }
                    }

                    // Status logs of this order, in the order the query returned them. No ordering
                    // is applied, so when a status occurs twice, the later row in that order
                    // supplies the user and time.
                    var List_work_order_logs = List_Invoice_Details.Where(x => x.id_work_order == id_workOrder).ToList();

                    foreach (var items in List_work_order_logs)
                    {
                        // Users matching the author of this log. When no user row matches, the log
                        // sets nothing.
                        var userLogs = userName.Where(x => x.id_user == items.id_user).ToList();

                        //Fecha de entraga
                        if (items.id_estatus == 8)
                        {
                            // Status 8 sets the delivery user and time. created_at.ToString()
                            // formats the time with the current culture.
                            foreach (var usuario in userLogs)
                            {

                                fechAndHourDeliver = items.created_at.ToString();
                                // Joins the three name parts with spaces, so a null maternal
                                // surname leaves a trailing space.
                                userDeliver = usuario.name + " " + usuario.paternal_surname + " " + usuario.maternal_surname;
                                deliver = true;
                            }
                        }
                        //Fecha de completado

                        if (items.id_estatus == 7)
                        {
                            // Status 7 sets the send2 user and time.
                            foreach (var usuario in userLogs)
                            {

                                fechAndHourSend2 = items.created_at.ToString();
                                userSend2 = usuario.name + " " + usuario.paternal_surname + " " + usuario.maternal_surname;
                                send2 = true;
                            }
                        }

                        //Fecha de entraga a doctor
                        if (items.id_estatus == 8)
                        {
                            foreach (var usuario in userLogs)
                            {

                                fechAndHourDeliver = items.created_at.ToString();
                                userDeliver = usuario.name + " " + usuario.paternal_surname + " " + usuario.maternal_surname;
                                deliver = true;
                            }
                        }
                        //Fecha de entrega a paciente
                        if (items.id_estatus == 9)
                        {
                            // Status 9 sets the send user and time.
                            foreach (var usuario in userLogs)
                            {

                                fechAndHourSend = items.created_at.ToString();
                                userSend = usuario.name + " " + usuario.paternal_surname + " " + usuario.maternal_surname;
                                send = true;
                            }
                        }

                    }
                }
                else if (item.id_company != null)
                {
                    // Company orders look up invoice lines by company and order. UUID and email
                    // follow the same first-line rule as the patient case.
                    var list = invoiceCompany.Where(x => x.Invoices.id_company == item.id_company && x.id_work_order == id_workOrder)
                                             .ToList();

                    if (list.Count() > 0)
                    {
                        valid_invoice = true;

                        foreach (var items in list)
                        {
                            if (UUID == "")
                            {
                                UUID = items.Invoices.UUID;
                            }

                            if (email == "")
                            {
                                if (items.Invoices.is_send_invoice == true)
                                {
                                    email = "1";
                                }
                                else
                                {
                                    email = "0";
                                }
                            }

                        }
                    }
                }

                // The output row takes the list fields plus the invoice and log values gathered
                // above. is_send_email is true only when the first invoice line had
                // is_send_invoice set.
                lista.Add(new WorkOrderDetailPatient
                {
                    nim = item.nim == "" ? null : item.nim,
                    name_patient = item.name_patient,
                    name_branch = item.name_branch,
                    membership = item.membership,
                    id_work_order = item.id_work_order,
                    id_patient = item.id_patient,
                    id_estatus_order = item.id_estatus_order,
                    is_parcial = item.is_parcial,
                    fechAndDate = item.fechAndDate,
                    paid = item.paid,
                    valid_invoice = valid_invoice,
                    listExam = item.listExam,
                    listProfileWorkOrders = item.listProfileWorkOrders,
                    UUID = UUID,
                    is_send_email = email == "1" ? true : false,
                    id_company = item.id_company,
                    name_company = item.name_company,
                    idpay = idPayMethod,
                    send_doctor = item.send_doctor,
                    username_deliver = userDeliver,
                    fechAndHour_deliver = fechAndHourDeliver,
                    deliver = deliver,
                    username_send = userSend,
                    fechAndHour_send = fechAndHourSend,
                    send = send,
                    username_send2 = userSend2,
                    fechAndHour_send2 = fechAndHourSend2,
                    send2 = send2,
                    validF = item.validF,
                    dateFech = item.dateFech,
                    send_doctor1 = item.send_doctor1,
                    send_patient1 = item.send_patient1,
                    is_invoiced = item.is_invoiced
                });

                // Every returned row gets the same shared section list. It holds the sections
                // gathered from all orders processed so far.
                lista[lista.Count - 1].listSections = lista_secciones;
            }

            // The rows reach the result in the same order as lWorker.
            result.WorkOrderDetailPatient = lista;

            // Every order of the branch created in the current calendar month and year, by local
            // time.
            masterData = await _context.WorkOrder
                                        .Include(i => i.IncomeType)
                                        .Include(i => i.branch)
                                        .Include(i => i.company)
                                        .Include(i => i.WorkOrderExams)
                                       .Include(i => i.WorkOrderProfiles)
                                        .Where(a => a.id_branch == id_commercial_line)
                                        .Where(x => x.created_at.Month == DateTime.Now.Month && x.created_at.Year == DateTime.Now.Year)
                                        .OrderByDescending(x => x.created_at)
                                        .ToListAsync();

            int total_Exam2 = 0, total_Typeprofile2 = 0;

            foreach (var wo in masterData)
            {
                if (wo.WorkOrderExams.Count > 0)
                {
                    total_Exam2 += wo.WorkOrderExams.Count;
                }
                else if (wo.WorkOrderProfiles.Count > 0)
                {
                    total_Typeprofile2 += wo.WorkOrderProfiles.Count;
                }
            }

            // total_MountEP is the number of this month's orders for the branch.
            result.total_MountEP = masterData.Count;

            // The spreadsheet rows come from List_Excel for the same branch id and are stored on
            // the result.
            lista_excel = await List_Excel(id_commercial_line);
            result.lista_excel = lista_excel;

            // The result holds today's counters, this month's count, the detail rows shaped by the
            // filters and the spreadsheet list.
            return result;
        }
    }
}
