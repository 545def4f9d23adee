/*
 * Drives one complete laboratory flow through the program's services in a single test, starting
 * from the reference rows the program ships. It creates catalogs, a branch, a doctor, a patient
 * and a cashier, then an exam with a price, a method, an analyte range, a profile and a quote. A
 * cash-paid work order follows, with its result captured, validated, released and printed. Last
 * come an invoice on a new series and a cash flow. Each step feeds the next through ids read from
 * the returned models or, when a call returns none, queried back from the database.
 */
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Interfaces.Cfdi;
using Microsoft.EntityFrameworkCore;
using Xunit;
using Exams = Kernel.Domain.DTO.Configuration.Exams;
using Invoices = Kernel.Domain.DTO.Configuration.Invoices;

namespace Kernel.Tests;

/// <summary>
/// The program on an empty database of its own, with the reference rows it ships and no row added by the
/// test, runs a laboratory's main line through its services: from the catalogs to a stamped invoice and a cash flow.
/// </summary>
[Collection("Work orders")] // its order makes sticker files as WorkOrderTests' orders do
public class MainLineTests(KernelFactory factory) : IClassFixture<KernelFactory>
{
    /// <summary>
    /// Short forms of the factory calls, so that every service call runs in its own scope, as a
    /// request would.
    /// </summary>
    private Task<T> Call<TService, T>(Func<TService, Task<T>> call) where TService : notnull => factory.Call(call);
    private Task Call<TService>(Func<TService, Task> call) where TService : notnull => factory.Call(call);
    /// <summary>
    /// Reads the database directly, for ids that the service calls don't return.
    /// </summary>
    private Task<T> Read<T>(Func<Kernel.Data.DbContextKernel, Task<T>> read) => factory.Data(read);

    /// <summary>
    /// Every step depends on the ones before, so a failure anywhere stops the whole line at that
    /// point.
    /// </summary>
    [Fact]
    public async Task A_fresh_program_runs_from_the_catalogs_to_a_stamped_invoice()
    {
        // Ids of shipped reference rows that the test relies on instead of creating them; Cash
        // serves both as the pay method of the order and as the invoice's pay form.
        const int Line = 1, Sonora = 26, Woman = 1, Chemistry = 1, Manual = 1, Cash = 1, Numeric = 2;
        // catalogs, a branch, a doctor, a patient and a cashier
        await Call<ISpecimenService>(s => s.Create(new() { name = "suero", abbreviation = "su" }));
        await Call<ISpecimenProvenanceService>(s => s.Create(new() { name = "venosa", abbreviation = "ve" }));
        await Call<IBranchService>(s => s.Create(new() { id_commercial_line = Line, id_state = Sonora, id_municipality = 1, name = "matriz", code = "m", number_phone = "1", email = "m@x", address = "a", colony = "c", url = "" }));
        // SingleAsync only succeeds while these three tables hold just the rows created above,
        // which holds on this class's own fresh database.
        var (specimen, provenance, branch) = await Read(async db => ((await db.Specimens.SingleAsync()).id_specimen, (await db.SpecimenProvenances.SingleAsync()).id_specimen_provenance, await db.Branch.SingleAsync()));
        await Call<IDoctorService, Kernel.Domain.DTO.Configuration.Doctors.DoctorViewModel>(s => s.Create(new() { name = "dr lopez", name_specialty = "General" }));
        // Create returns the patient's detail, whose id the order and the invoice use.
        var patient = (await Call<IPatientService, Kernel.Domain.DTO.Configuration.Patients.DetailViewModel>(s => s.Create(new() { id_gender = Woman, name = "ana", paternal_surname = "ruiz",
            maternal_surname = "paz", birthday = "1990-05-01", email_patient = "ana@localhost", cp_patient = "83000", phone = "1", curp = "ruia900501", membership = "", new_social_gender = "" }))).id_patient;
        await Call<IUserService>(s => s.Create(new() { username = "cajero", password = "c-1", name = "CAJERO" }));
        // The user service's Create returns nothing, so the cashier's id is looked up by username.
        var user = await Read(db => db.Users.Where(u => u.username == "cajero").Select(u => u.id_user).SingleAsync());

        // an exam priced on the line, its method, a numeric analyte with its range, a profile and a quote
        var exam = (await Call<IExamService, Exams.DetailViewModel>(s => s.Create(new Exams.CreateViewModel { id_section = Chemistry, id_specimen = specimen, id_specimen_provenance = provenance,
            code = "glu", alias = "glu", name = "glucosa", abbreviation = "glu", is_simple = false, list_prices = [new() { id_commercial_line = Line, price_commercial_line = 116 }], list_transports = [] }))).id_exam;
        // The method ties the exam to Manual, and its id is referenced by the analyte's range and
        // by the capture.
        var method = (await Call<IExamMethodService, Kernel.Domain.DTO.Configuration.ExamMethods.ResultCreateExamMethodViewModel>(s => s.Create(new() { id_exam = exam, id_method = new() { value = Manual }, id_machine_models = [] }))).id_exam_method;
        // The ids of -1 mark the analyte and its range as new. The normal band of 70 to 110 means
        // the capture of 95 later falls inside it.
        await Call<IExamService>(s => s.CreateOrUpdateAnalytes([new() { id_analyte = -1, id_analyte_group = 0, id_exam = exam, name = "Glucosa", id_type_analyte = Numeric, integers = 3, compute = "", print = true,
            analyte_age_gender_ranges = [new() { id_analyte_age_gender_range = -1, id_exam_method = method, days_from = 0, days_to = 36500 }],
            analyte_number_alerts = [new() { id_analyte_age_gender_range = -1, low_alert = 40, low = 70, normal_min = 70, normal_max = 110, high = 110, high_alert = 400 }] }]));
        // CreateOrUpdateAnalytes returns nothing here, so the analyte id is read back by exam.
        var analyte = await Read(db => db.Analytes.Where(a => a.id_exam == exam).Select(a => a.id_analyte).SingleAsync());
        await Call<IProfileService, Kernel.Domain.DTO.Configuration.Profiles.ProfileViewModel>(s => s.Create(new() { name = "basico", abbreviation = "bas", code = "bas",
            ProfileExam = [new() { id_commercial_line = Line, exams = [new() { id_exam = exam, order = 1 }] }] }));
        // Exactly one of the exam's price rows carries a rate, and that price is used by the quote
        // and the order.
        var price = await Read(db => db.Price.Where(p => p.id_exam == exam && p.id_rate != null).Select(p => p.id_price).SingleAsync());
        // The quote for the same exam must come back with a non-zero id.
        Assert.NotEqual(0, (await Call<IQuoterService, Kernel.Domain.DTO.Configuration.Quoter.QuoterReturnId>(s => s.Create(new() { id_branch = branch.id_branch, name = "ana", paternal_surname = "ruiz",
            maternal_surname = "paz", observations = "", email = "ana@localhost", phone = "", ListQuoterTests = [new() { id_exam = exam, id_price = price, check_specimen = true }] }, user))).id_quoter);

        // the order paid in cash, captured, validated, released and printed
        var order = (await Call<IWorkOrderService, ResultViewModel>(s => s.Create(new CreateViewModel { id_patient = patient, id_branch = branch.id_branch, id_income_type = 1, id_printer_point = 1,
            listExamProfile = [new() { id_exam = exam, id_price = price, name = "GLUCOSA", check_specimen = true, array_specimens = [] }],
            listPayMethods = [new() { id_pay_method = Cash, amount = 116 }], listDoctors = [] }, user))).id_work_order;
        // The order's exam row and its nim are read back, because the capture, validation, release
        // and printing address them.
        var (woe, nim) = await Read(async db => ((await db.WorkOrderExam.SingleAsync(x => x.id_work_order == order)).id_work_order_exam, (await db.WorkOrder.FindAsync(order))!.nim));
        // Captures "95" for the analyte on the order's exam, naming the method in each of its
        // method fields.
        await Call<IExamService, List<ItemAnalyteCapture>>(s => s.SaveCapture(new SaveCapture { id_work_order = order, bacteriums_capture = [], analytes_capture = [new() { id = analyte, capture = "95",
            id_exam = exam, id_work_order_exam = woe, id_type_analyte = Numeric, sub_id = "", id_exam_method_main = Manual, id_exam_method = method, id_app_code_or_method_exam = method }] }, user));
        // Validation precedes the release, which is asked for the Chemistry section only.
        await Call<IExamService>(s => s.ValidateExam(new() { id_exam = exam, id_work_order_exam = woe }, user));
        // The release must report success for the order.
        Assert.True((await Call<IExamService, DataReleaseWorkOrder>(s => s.ReleaseWorkOrder(new ReleaseWorkOrder { id_work_order = order, nim = nim, sections = [Chemistry] }, user))).release);
        // MakeResult returns a file name under Storage/Temp, resolved against the host folder that
        // KernelFactory made the current directory; the text PrintTests.PdfText gives for that
        // file must include the exam name.
        Assert.Contains("GLUCOSA", PrintTests.PdfText(Path.Combine("Storage", "Temp", await Call<IPrintResultService, string>(s => s.MakeResult(nim, 0, true)))));
        // The ticket and the stickers only need to come back non-empty.
        Assert.NotEmpty(await Call<IPrintTicketService, string>(s => s.makeTicket(order)));
        Assert.NotEmpty(await Call<IPrintTicketService, string>(s => s.printStickers(order)));

        // the invoice of the order, on the branch's series, and the day's cash flow
        await Call<ISettingsSeriesFoliosService>(s => s.Create(new() { id_branch = branch.id_branch, id_commercial_line = Line, id_type_document = 1, code = "F1", serie = "A", initial_folio = 1 }));
        // Today is used as both the start and end of the date range, which covers an order created
        // during this test run.
        var today = DateTime.Today.ToString("yyyy-MM-dd");
        // Exactly one detail line comes back for this order, and its unit, product class, price
        // and tax fill the invoice detail below.
        var line = Assert.Single(await Call<IInvoicesService, List<Invoices.ListDetailWorkOrder>>(s => s.GetDetailOrdersForGlobal(1, 0, today, today, order, "ADMISION", false)));
        // The invoice is built on the same branch and line as the series created above, so it
        // draws its serie and folio from it.
        var invoice = await Call<IInvoicesService, Invoices.DetailViewModel>(s => s.CreateOrUpdateInvoice(new Invoices.CreateViewModel { id_branch = branch.id_branch, id_patient = patient,
            id_commercial_line = Line, id_tax_regime_issuing = 1, id_tax_regime_receptor = 2, id_use_cfdi = 2, id_pay_form = Cash, id_coin = 1, id_user = user, name_pay_method = "PUE",
            expedition_place = "83000", name_issuing = "Laboratorio", rfc_issuing = "LAB010101AAA", postal_code_issuing = "83000", name_receptor = "Ana Ruiz Paz", rfc_receptor = "RUPA900501AB1",
            postal_code_receptor = "83000", email_receptor = "ana@localhost", payment_conditions = "", type_change_coin = 1, additional_comments = "", type_document = "I", type_invoice_company = "1",
            listInvoiceDetails = [new() { id_work_order = order, id_work_order_exam = woe, id_unit = line.id_unit, id_class_product_service = line.id_class_product_service,
                product_code_service = line.class_product_code_service, code_unit = line.code_unit, name_unit = line.name_unit, nim = nim, description = line.name, price = line.price, price_tax = line.price_tax }] }, false));
        // The first invoice on a series with initial_folio 1 is stored as serie "A", folio "1".
        Assert.Equal(("A", "1"), await Read(async db => { var i = await db.Invoice.SingleAsync(x => x.id_invoice == invoice.id_invoice); return (i.serie, i.folio); }));
        // A cash flow that spans just this order, for the 116 it was paid, must come back with a
        // non-zero id.
        Assert.NotEqual(0, await Call<ICashFlowService, int>(s => s.Create(new() { id_branch = branch.id_branch, id_work_order_first = order, id_work_order_last = order, amount = 116, capture_amount = 116, comments = "" }, user)));
    }
}
