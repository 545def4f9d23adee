/*
 * Order-side operations of WorkOrderService: finding a patient's orders, the day's work sheet,
 * editing, cancelling and paying off orders, today's payment dashboard, and helpers for cash cuts
 * and client billing. Whoever authorizes a cancel or reads an order's information is checked by
 * AuthorizeUser through IUserService.ConectHtds. UpdateWorkOrder runs in a fixed order. Header,
 * doctors and payments are saved first, and paid is then worked out from those saved payments.
 * After that, tests are cancelled or added, devolutions recorded and the ticket printed again.
 * Whether an order is paid hinges on any "CREDITO" payment of it still not being fully paid.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Kernel.Entities.Operation;
using Kernel.Entities.Security;
using Kernel.Utils;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// The IWorkOrderService members no other piece holds, and the helpers the other pieces call.
    /// </summary>
    public partial class WorkOrderService
    {
        /// <summary>
        /// The patient's orders, newest first, each as SearchWorkOrderFromNim lists it.
        /// </summary>
        public async Task<List<ListFilterWorkOrder>> SearchWorkOrderFromPatient(int id_patient)
        {
            // Only id and nim are fetched. Each order's nim is then searched separately, one
            // search per order, keeping the newest-first order.
            var orders = await _context.WorkOrder.Where(x => x.id_patient == id_patient).OrderByDescending(x => x.created_at)
                .Select(x => new { x.id_work_order, x.nim }).ToListAsync();

            var result = new List<ListFilterWorkOrder>();
            foreach (var order in orders)
                result.AddRange((await SearchWorkOrderFromNim(order.nim)).Where(x => x.id_work_order == order.id_work_order));
            return result;
        }

        /// <summary>
        /// The day's work sheet PDF: the exams GetExamsCheckSpecimen lists, one block per order (nim).
        /// </summary>
        public async Task<string> GetDownloadSheetWorkDay(WorkSheetDayViewModel model)
        {
            List<ExamSpecimenCheck> exams = await GetExamsCheckSpecimen(model);

            // Exams are grouped by nim: the first exam of a nim opens its block and later ones are
            // appended to it.
            var sheets = new Dictionary<string, ListExamSpecimenCheck?>();
            foreach (var exam in exams)
            {
                if (!sheets.ContainsKey(exam.nim))
                    sheets.Add(exam.nim, new ListExamSpecimenCheck { nim = exam.nim, examenes = new List<ExamSpecimenCheck>() });
                sheets[exam.nim].examenes.Add(exam);
            }

            // A missing branch or section gives an empty name and a null logo rather than an
            // error.
            var branch = await _context.Branch.FirstOrDefaultAsync(x => x.id_branch == model.id_branch);
            var section = await _context.Sections.FirstOrDefaultAsync(x => x.id_section == model.id_section);

            return _createPdfUtility.CreateWorkSheetDay(sheets, exams, branch?.name ?? "", section?.name ?? "", model.date,
                model.checkTypePrint, _config, branch?.logo);
        }

        /// <summary>
        /// The order as SearchWorkOrderFromNim lists it, once the employee (username, password) signs in.
        /// </summary>
        public async Task<ListFilterWorkOrder> GetInformationWorkOrder(GetInformationWorkOrder model)
        {
            // Sign-in comes first, so a refused employee gets nothing, not even a not-found for an
            // unknown order.
            await AuthorizeUser(model.username, model.password);

            var work_order = await _context.WorkOrder.FirstOrDefaultAsync(x => x.id_work_order == model.id_work_order);
            if (work_order == null) throw new KernelNotFoundException("No se encontro la admisión");

            // First throws InvalidOperationException when the nim search has no row for this
            // order.
            return (await SearchWorkOrderFromNim(work_order.nim)).First(x => x.id_work_order == work_order.id_work_order);
        }

        /// <summary>
        /// Saves the edit of an order: its header, new doctors, new or changed payments, new exams and profiles (with their
        /// discount), cancelled ones and devolutions; then prints its stickers and ticket again. A cancelled order can't be
        /// edited.
        /// </summary>
        public async Task<ResultViewModel> UpdateWorkOrder(WorkOrderUpdateViewModel model)
        {
            // Convert.ToBoolean yields false for a missing setting; text other than true or false,
            // in any case, makes it throw.
            bool iva = Convert.ToBoolean(_config["ConfigPrices:iva"]);
            var work_order = await _context.WorkOrder.FirstOrDefaultAsync(x => x.id_work_order == model.id_work_order);
            if (work_order == null) throw new KernelNotFoundException("No se encontro la admisión");
            if (work_order.id_estatus_order == (int)EnumStatusWorkOrder.cancelado)
                throw new KernelConflictException("La admisión está cancelada");

            // A patient id of 0 or less keeps the current patient. A company id of 0 clears the
            // company, leaving the patient as payer.
            if (model.id_patient > 0) work_order.id_patient = model.id_patient;
            work_order.id_company = model.id_company == 0 ? null : model.id_company;
            work_order.observations = model.observations;
            work_order.observations_general = model.observations_general;
            work_order.print_results = model.print_results;
            work_order.send_whatsapp = model.send_whatsapp;
            work_order.send_doctor = model.send_doctor;
            work_order.results_partial = model.results_partial;
            work_order.send_email = model.send_email;
            // The header is saved before any child rows are touched.
            await _context.SaveChangesAsync();

            foreach (var doctor in model.listDoctors ?? new())
            {
                // Only doctors without an id_work_order_doctor and not yet on the order are added.
                // Doctors left out of the list stay on the order.
                if (doctor.id_work_order_doctor == null && !await _context.WorkOrderDoctors.AnyAsync(x => x.id_work_order == work_order.id_work_order && x.id_doctor == doctor.id_doctor))
                    _context.WorkOrderDoctors.Add(new WorkOrderDoctors { id_work_order = work_order.id_work_order, id_doctor = doctor.id_doctor });
            }

            foreach (var pay in model.listPayMethods ?? new())
            {
                // A row without id_work_order_pay is new, and its method must exist. A "CREDITO"
                // method makes it an open credit with fully_paid false.
                if (pay.id_work_order_pay == null)
                {
                    var method = await _context.PayMethod.FirstOrDefaultAsync(x => x.id_pay_method == pay.id_pay_method);
                    if (method == null) throw new KernelNotFoundException("No se encontro el método de pago");
                    _context.WorkOrderPayments.Add(new WorkOrderPayments
                    {
                        id_work_order = work_order.id_work_order,
                        id_pay_method = pay.id_pay_method,
                        amount = pay.amount,
                        fully_paid = method.name != "CREDITO",
                        id_user = model.id_user,
                        id_branch = pay.id_branch ?? model.id_branch
                    });
                }
                else
                {
                    // An existing payment only takes the new amount; an id that is not found is
                    // passed over.
                    var payment = await _context.WorkOrderPayments.FirstOrDefaultAsync(x => x.id_work_order_pay == pay.id_work_order_pay);
                    if (payment != null) payment.amount = pay.amount;
                }
            }
            // Payments are saved before the paid check, since AnyAsync reads the database and
            // would miss rows that are only tracked.
            await _context.SaveChangesAsync();

            // As in Create, an order its patient pays stays unpaid while some credit is open.
            if (work_order.id_company == null)
            {
                // Example: a cash payment plus an open credit leave paid false. Once
                // LiquidedWorkOrder settles the credit, paid turns true. Orders with a company are
                // not touched here.
                work_order.paid = !await _context.WorkOrderPayments.AnyAsync(x => x.id_work_order == work_order.id_work_order && x.PayMethod.name == "CREDITO" && !x.fully_paid);
                await _context.SaveChangesAsync();
            }

            foreach (var test in model.listTest ?? new())
            {
                // A test already on the order and now marked cancelled is cancelled. A test not
                // yet on it and not cancelled is added. The other two combinations are ignored.
                if (test.exist && test.is_canceled)
                    await CancelTest(test, model.id_user);
                else if (!test.exist && !test.is_canceled)
                    await AddTest(work_order, test, model.id_user, iva);
            }

            if (model.listDevolutions?.listTestDevolution?.Count > 0)
            {
                // Devolutions go through SaveDevolution with an empty payment list.
                await SaveDevolution(new WorkOrderSaveDevolution
                {
                    id_user = model.id_user,
                    id_branch = model.id_branch,
                    listDevolutions = model.listDevolutions,
                    listPayments = new List<WorkOrderPaymentsUpdate>()
                });
            }

            // Stickers and ticket are printed last, after every change above is saved.
            await print_ticket_update(work_order.id_work_order, model.id_printer_point);

            return new ResultViewModel { id_work_order = work_order.id_work_order };
        }

        /// <summary>
        /// Cancels an order once the authorizing employee signs in: every exam still standing gets status 20 (with the
        /// checks of UpdateLogsCancel), the refund is recorded and the order takes status 20. An order already cancelled
        /// can't be cancelled again.
        /// </summary>
        public async Task CancelWorkOrder(CancelWorkOrderView model)
        {
            var work_order = await _context.WorkOrder.FirstOrDefaultAsync(x => x.id_work_order == model.id_work_order);
            if (work_order == null) throw new KernelNotFoundException("No se encontro la admisión");
            if (work_order.id_estatus_order == (int)EnumStatusWorkOrder.cancelado)
                throw new KernelConflictException("La admisión ya está cancelada");

            // Authorization comes after the order checks; a refused authorizer stops the call
            // before anything changes.
            User authorizer = await AuthorizeUser(model.user_autorize, model.password_autorize);

            // The profile is included so its id can be passed to UpdateLogsCancel. Exams already
            // cancelled are skipped.
            var exams = await _context.WorkOrderExam.Include(x => x.workOrderProfile)
                .Where(x => x.id_work_order == work_order.id_work_order && !x.is_canceled).ToListAsync();
            foreach (var exam in exams)
            {
                await UpdateLogsCancel((int)EnumStatusExams.cancelado, exam.id_work_order_exam, exam.id_work_order, model.id_user, exam.id_exam,
                    "N/A", exam.id_exam_method ?? 0, 0, 0, exam.workOrderProfile?.id_profile ?? 0);
            }

            // A refund is recorded only for a positive total. It is paid back with the cash method
            // id from ConfigApp:cash_id_pay_method, on the order's branch, and names the
            // authorizer.
            if (model.total_devolution > 0)
            {
                _context.WorkOrderDevolution.Add(new WorkOrderDevolutions
                {
                    id_work_order = work_order.id_work_order,
                    id_return_reason = model.id_return_reason_woc,
                    id_pay_method = Convert.ToInt32(_config["ConfigApp:cash_id_pay_method"]),
                    amount = (decimal)model.total_devolution,
                    percentage_return = model.percentage_return,
                    id_status_work_order = (int)EnumStatusWorkOrder.cancelado,
                    id_user_autorized = authorizer.id_user,
                    id_branch = work_order.id_branch
                });
            }

            // Status, log entry and devolution are written together by the one SaveChangesAsync
            // below.
            work_order.id_estatus_order = (int)EnumStatusWorkOrder.cancelado;
            _context.Work_Order_Logs.Add(new WorkOrderLogs { id_work_order = work_order.id_work_order, id_estatus = work_order.id_estatus_order, id_user = model.id_user });
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Pays off a credit: the credit payment is settled, the amount paid is recorded with its method, and the order is
        /// paid once no credit of it stays open.
        /// </summary>
        public async Task LiquidedWorkOrder(LiquidedWorkOrderView model)
        {
            var credit = await _context.WorkOrderPayments.FirstOrDefaultAsync(x => x.id_work_order_pay == model.id_work_order_pay);
            if (credit == null) throw new KernelNotFoundException("No se encontro el pago");

            // The credit is settled whatever amount_liquided is. The amount itself goes on a new,
            // already paid row of the chosen method.
            credit.fully_paid = true;
            _context.WorkOrderPayments.Add(new WorkOrderPayments
            {
                id_work_order = credit.id_work_order,
                id_pay_method = model.id_method_pay,
                amount = model.amount_liquided,
                fully_paid = true,
                id_user = model.id_user,
                id_branch = model.id_branch
            });
            // Saved first so that the open-credit check below sees the settled credit.
            await _context.SaveChangesAsync();

            // Example: an order with two credits stays unpaid after one is paid off and becomes
            // paid with the second. FirstAsync expects the order to exist.
            if (!await _context.WorkOrderPayments.AnyAsync(x => x.id_work_order == credit.id_work_order && x.PayMethod.name == "CREDITO" && !x.fully_paid))
            {
                var work_order = await _context.WorkOrder.FirstAsync(x => x.id_work_order == credit.id_work_order);
                work_order.paid = true;
                await _context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Today's payments at the branches of a commercial line, one row each (method and amount), newest first, with
        /// the count of their orders, split into patients' and companies'.
        /// </summary>
        public async Task<WorkOrderDashboard> DetailCashPayments(int id_commercial_line)
        {
            // Today runs from local midnight to the next one: created_at in [today, today + 1
            // day).
            DateTime today = DateTime.Today;
            var payments = await _context.WorkOrderPayments
                .Include(x => x.PayMethod)
                .Include(x => x.WorkOrder).ThenInclude(x => x.patient)
                .Include(x => x.WorkOrder).ThenInclude(x => x.branch)
                .Include(x => x.WorkOrder).ThenInclude(x => x.company)
                .Where(x => x.WorkOrder.branch.id_commercial_line == id_commercial_line && x.created_at >= today && x.created_at < today.AddDays(1))
                .OrderByDescending(x => x.created_at)
                .ToListAsync();

            // Orders are counted once each, e.g. three payments of two orders give
            // total_Work_Orders 2. They are then split by whether a company is set.
            var orders = payments.Select(x => x.WorkOrder).DistinctBy(x => x.id_work_order).ToList();
            // Each row shows the date as "dd/MM/yyyy" and the time as "hh:mm tt", a 12-hour clock,
            // so 15:05 shows as 03:05 PM. A payment whose order has no patient gets an empty name.
            return new WorkOrderDashboard
            {
                WorkOrderDetailPatient = payments.Select(x => new WorkOrderDetailPatient
                {
                    id_work_order = x.id_work_order,
                    id_patient = x.WorkOrder.id_patient,
                    nim = x.WorkOrder.nim,
                    name_patient = x.WorkOrder.patient == null ? "" : x.WorkOrder.patient.name + " " + x.WorkOrder.patient.paternal_surname + " " + x.WorkOrder.patient.maternal_surname,
                    name_branch = x.WorkOrder.branch.name,
                    id_estatus_order = x.WorkOrder.id_estatus_order,
                    paid = x.WorkOrder.paid,
                    id_company = x.WorkOrder.id_company,
                    name_company = x.WorkOrder.company?.name,
                    idpay = x.id_pay_method,
                    nameMethod = x.PayMethod.name,
                    amount = x.amount,
                    id_user = x.id_user,
                    fechAndDate = x.created_at.ToString("dd/MM/yyyy"),
                    dateFech = x.created_at.ToString("hh:mm tt")
                }).ToList(),
                total_Work_Orders = orders.Count,
                total_Patient = orders.Count(x => x.id_company == null),
                total_PatienCompany = orders.Count(x => x.id_company != null)
            };
        }

        /// <summary>
        /// The receipts of a branch's cash cut in pesos (CFDs): each payment taken at the branch from date_from to date_to
        /// (both days whole), save open credit ("CREDITO") and payments of cancelled orders.
        /// </summary>
        private async Task<List<WorkOrderDetailCut>> GetCFDsCut(int id_branch, string date_from, string date_to)
        {
            // DateTime.Parse follows the current culture and throws on text it can't read. Both
            // ends drop the time, and the end moves to the next midnight. Example: the same day
            // for both gives [that day 00:00, next day 00:00).
            DateTime from = DateTime.Parse(date_from).Date;
            DateTime to = DateTime.Parse(date_to).Date.AddDays(1);

            // Credit rows are left out since no cash came in, and so are payments of cancelled
            // orders.
            var amounts = await _context.WorkOrderPayments
                .Where(x => x.id_branch == id_branch && x.created_at >= from && x.created_at < to)
                .Where(x => x.PayMethod.name != "CREDITO" && x.WorkOrder.id_estatus_order != (int)EnumStatusWorkOrder.cancelado)
                .Select(x => x.amount).ToListAsync();

            // Each payment becomes one row in pesos at rate 1; total is the amount's ToString in
            // the current culture.
            return amounts.Select(amount => new WorkOrderDetailCut { total = amount.ToString(), currency = "MXN", nationality = "NACIONAL", exchange_rate = 1 }).ToList();
        }

        /// <summary>
        /// The receipts of a branch's cash cut in a foreign currency: each stamped, uncancelled invoice of the branch from
        /// date_from to date_to (both days whole) in a coin other than MXN, its total (lines plus urgency and tax, less
        /// retentions) in that coin, at the invoice's exchange rate.
        /// </summary>
        private async Task<List<WorkOrderDetailCut>> GetForeignCut(int id_branch, string date_from, string date_to)
        {
            DateTime from = DateTime.Parse(date_from).Date;
            DateTime to = DateTime.Parse(date_to).Date.AddDays(1);

            // Same whole-day window as GetCFDsCut. Only stamped, uncancelled invoices in a coin
            // other than MXN count.
            var invoices = await _context.Invoice
                .Where(x => x.id_branch == id_branch && x.created_at >= from && x.created_at < to)
                .Where(x => x.is_stamped && x.date_cancellation == null && x.Coins.code != "MXN")
                .Select(x => new
                {
                    total = x.InvoiceDetails.Sum(d => d.price + d.price_urgent + d.price_tax - d.price_retentions),
                    x.Coins.code,
                    x.type_change_coin
                }).ToListAsync();

            // Each total stays in the invoice's own coin, with its stored type_change_coin as the
            // rate.
            return invoices.Select(x => new WorkOrderDetailCut { total = x.total.ToString(), currency = x.code, nationality = "EXTRANJERO", exchange_rate = x.type_change_coin }).ToList();
        }

        /// <summary>
        /// The company's last closed agreement period (from, to), or null when it has none.
        /// </summary>
        private async Task<ClientInvoicePeriod?> GetDatesByClient(int id_client)
        {
            // Only periods with an end date are considered, and the one with the latest end wins.
            var period = await _context.AgreementPeriod
                .Where(x => x.Agreement.id_company == id_client && x.to != null)
                .OrderByDescending(x => x.to)
                .FirstOrDefaultAsync();

            return period == null ? null : new ClientInvoicePeriod(period.from, period.to);
        }

        /// <summary>
        /// The company's orders with tests left to bill (GetListInvoiceAsync), within the given dates when there are any.
        /// </summary>
        private async Task<List<WorkOrderInvoiceViewModel>> GetDatesForRoutineInvoice(int id_client, string date_ini = "", string date_end = "")
        {
            // The dates are normalized to yyyy-MM-dd only when both are given. Otherwise both
            // reach GetListInvoiceAsync as they came, e.g. empty for no range.
            if (!string.IsNullOrEmpty(date_ini) && !string.IsNullOrEmpty(date_end))
            {
                date_ini = DateTime.Parse(date_ini).ToString("yyyy-MM-dd");
                date_end = DateTime.Parse(date_end).ToString("yyyy-MM-dd");
            }
            return await GetListInvoiceAsync(id_client, 0, 0, date_ini, date_end);
        }

        /// <summary>
        /// Start and end of an agreement period, as GetDatesByClient returns them.
        /// </summary>
        private sealed record ClientInvoicePeriod(DateTime? date_start, DateTime? date_end);

        /// <summary>
        /// Used by AuthorizeUser for the employee sign-in.
        /// </summary>
        private readonly IUserService _userService;

        /// <summary>
        /// Signs the employee in through IUserService.ConectHtds with the User's id_external; an unknown user
        /// or a refused password is an authentication error.
        /// </summary>
        private async Task<User> AuthorizeUser(string username, string password)
        {
            // The username must match exactly as stored, with no trimming or case folding.
            var user = await _context.Users.FirstOrDefaultAsync(x => x.username == username);
            // The password is checked for the user's id_external with strict validation, so no
            // local user is created here.
            if (user == null || await _userService.ConectHtds(user.id_external, password, true) == null)
                throw new KernelAuthenticationException();
            return user;
        }

        /// <summary>
        /// Cancels an exam of the order, or every standing exam of a profile (UpdateLogsCancel, status 20).
        /// </summary>
        private async Task CancelTest(WorkOrderUpdateTest test, int id_user)
        {
            // An exam id selects that one exam. Without one, every uncancelled exam of the profile
            // row is taken.
            var exams = await _context.WorkOrderExam.Include(x => x.workOrderProfile)
                .Where(x => !x.is_canceled && (test.id_work_order_exam != null
                    ? x.id_work_order_exam == test.id_work_order_exam
                    : x.id_work_order_profile == test.id_work_order_profile))
                .ToListAsync();
            foreach (var exam in exams)
            {
                await UpdateLogsCancel((int)EnumStatusExams.cancelado, exam.id_work_order_exam, exam.id_work_order, id_user, exam.id_exam,
                    "N/A", exam.id_exam_method ?? 0, 0, 0, exam.workOrderProfile?.id_profile ?? 0);
            }
        }

        /// <summary>
        /// Adds an exam, or a profile with the exams of its definition, to the order, as Create does: the first active
        /// method, status 1 with the specimen taken (14 without), the log entry and the test's discount.
        /// </summary>
        private async Task AddTest(WorkOrder work_order, WorkOrderUpdateTest test, int id_user, bool iva)
        {
            // Stays null for a single exam; for a profile it holds the new profile row's id, which
            // decides the fields each exam gets.
            int? id_work_order_profile = null;
            List<int> ids_exams = new List<int>();
            if (test.id_profile != null)
            {
                var profile = new WorkOrderProfile
                {
                    id_work_order = work_order.id_work_order,
                    id_profile = (int)test.id_profile,
                    id_profile_price = test.id_profile_price == 0 ? null : test.id_profile_price,
                    is_urgent = test.is_urgent,
                    price_urgent = test.price_urgent,
                    enable_tax = iva
                };
                _context.WorkOrderProfile.Add(profile);
                // Saved at once so the profile row's generated id can be set on each of its exams.
                await _context.SaveChangesAsync();
                id_work_order_profile = profile.id_work_order_profile;
                // The profile's exams come from its definition in ProfileExams.
                ids_exams = await _context.ProfileExams.Where(x => x.id_profile == test.id_profile).Select(x => x.id_exam).ToListAsync();
                if (ids_exams.Count == 0) throw new KernelNotFoundException($"El perfil: {test.name} no tiene exámenes asignados");
            }
            else if (test.id_exam != null)
            {
                ids_exams.Add((int)test.id_exam);
            }

            // After the loop this holds the last exam row's id, which for a single-exam test is
            // that exam's row.
            int? id_work_order_exam = null;
            foreach (int id_exam in ids_exams)
            {
                var exam = await _context.Exams.Include(x => x.Section).FirstOrDefaultAsync(x => x.id_exam == id_exam);
                if (exam == null) throw new KernelNotFoundException("No se encontro el examen o su sección");
                var exam_method = await _context.ExamMethods.FirstOrDefaultAsync(x => x.id_exam == id_exam && x.firstOption == true && x.is_active == true);
                // Exams of an imaging section may go without a method. Any other exam needs an
                // active first-option method.
                if (exam_method == null && !(exam.Section?.is_imagenology ?? false))
                    throw new KernelConflictException($"El examen {exam.name} no cuenta con un metodo");

                // A single exam uses test.specimenExam. A profile's exam takes the entry of
                // test.listSpecimen with the same id_specimen, or none.
                var specimen = id_work_order_profile == null ? test.specimenExam : test.listSpecimen?.FirstOrDefault(x => x.id_specimen == exam.id_specimen);
                bool check_specimen = specimen?.check_specimen ?? false;
                // A checked specimen gives Muestra_Generada and stamps check_specimen_date now;
                // otherwise the status is Comentario_Muestra_recolectada.
                int id_estatus = check_specimen ? (int)EstatusExam.Muestra_Generada : (int)EstatusExam.Comentario_Muestra_recolectada;
                // Price id and urgent price go on a single exam only; for a profile they sit on
                // the profile row.
                var work_order_exam = new WorkOrderExam
                {
                    id_work_order = work_order.id_work_order,
                    id_work_order_profile = id_work_order_profile,
                    id_exam = id_exam,
                    id_exam_method = exam_method?.id_exam_method,
                    id_price = id_work_order_profile == null && test.id_price != 0 ? test.id_price : null,
                    check_specimen = check_specimen,
                    check_forwarded = specimen?.check_forwarded ?? false,
                    check_specimen_date = check_specimen ? DateTime.Now : null,
                    is_urgent = test.is_urgent,
                    price_urgent = id_work_order_profile == null ? test.price_urgent : 0,
                    id_estatus_exam = id_estatus,
                    is_wo_modified = true,
                    enable_tax = iva
                };
                _context.WorkOrderExam.Add(work_order_exam);
                // Saved per exam so that its generated id can be passed to UpdateLogs.
                await _context.SaveChangesAsync();
                await _examService.UpdateLogs(id_estatus, work_order_exam.id_work_order_exam, work_order.id_work_order, id_user, id_exam, "N/A",
                    exam_method?.id_exam_method ?? 0, 0, 0);
                id_work_order_exam = work_order_exam.id_work_order_exam;
            }

            // A discount row is added when any discount id or agreement is set. It belongs to the
            // profile row, or to the exam row for a single exam. Missing amounts count as 0.
            if (test.id_common_discount > 0 || test.id_special_discount > 0 || test.id_agreement > 0)
            {
                _context.WorkOrderDiscount.Add(new WorkOrderDiscount
                {
                    id_work_order_profile = id_work_order_profile,
                    id_work_order_exam = id_work_order_profile == null ? id_work_order_exam : null,
                    id_common_discount = test.id_common_discount > 0 ? test.id_common_discount : null,
                    id_special_discount = test.id_special_discount > 0 ? test.id_special_discount : null,
                    id_agreement = test.id_agreement > 0 ? test.id_agreement : null,
                    id_agreement_test_range = test.id_agreement_test_range,
                    amount = (decimal)(test.amount_discount ?? 0),
                    percentage = (float)(test.percentage_discount ?? 0)
                });
                await _context.SaveChangesAsync();
            }
        }
    }
}
