/*
 * Integration tests for the lab's printed output: result reports, microbiology reports, the online
 * results view, analyte lines, print lists, history charts, emails, stickers and tickets. Most
 * tests seed a released order through ReleasedOrder, call a service through the shared
 * KernelFactory, then open the file the service names under Storage/Temp or Storage/Stickers.
 * PdfText and PdfCodes check those files by extracting words with PdfPig and decoding QR or bar
 * codes with ZXing. The factory and its database are shared by every test of a class, so each test
 * seeds under its own NIM or a random stamp and reads back only its own rows.
 */
using System.Drawing;
using HtmlAgilityPack;
using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Domain.DTO.Configuration.Micro.Quoter;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.Chart;
using Kernel.Domain.DTO.Configuration.Sticker;
using Kernel.Domain.Exceptions;
using Newtonsoft.Json;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using Kernel.Entities.Security;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using UglyToad.PdfPig;
using Xunit;

namespace Kernel.Tests;

/// <summary>
/// xUnit builds one KernelFactory per test class and hands it to every test through the primary
/// constructor, so rows seeded by one test stay visible to the others.
/// </summary>
public class PrintTests(KernelFactory factory) : IClassFixture<KernelFactory>
{
    /// <summary>A patient's order with one exam (116 with tax) whose glucose result (120.5, range 70-100) is released and validated.</summary>
    public static async Task<WorkOrder> ReleasedOrder(KernelFactory factory, string nim) => await factory.Data(db =>
    {
        // The same user creates the order, releases the result and validates the analyte.
        var user = db.Row(new User { name = "Ana", paternal_surname = "Valida", maternal_surname = "Res" });
        // Status 6 is inserted only when absent because ReleasedOrder runs several times against
        // the same database, and a second insert of the same id would collide.
        if (!db.Status.Any(x => x.id_estatus == 6))
            db.Row(new Status { id_estatus = 6, name = "Liberado" });
        // Tests that pass a birthday to the print service use this same date, 1990-05-01.
        var patient = db.Row(new Patient { name = "Lucia", paternal_surname = "Perez", maternal_surname = "Gomez", birthday = new DateTime(1990, 5, 1), Gender = new Gender { name = "FEMENINO" } });
        // The password is "P" plus the NIM, so R1001 gets PR1001, the second segment of the QR
        // link and the password get_MedicalResults checks. The branch code is the NIM's first two
        // characters.
        var order = db.Row(new WorkOrder { nim = nim, password = "P" + nim, id_patient = patient.id_patient, id_user = user.id_user, id_estatus_order = 6, created_at = DateTime.Now.AddDays(-1),
            branch = db.Row(new Branch { name = "Matriz Centro", address = "Av. Uno 1", code = nim[..2] }), IncomeType = new IncomeType { name = "PARTICULAR" } });
        db.Row(new WorkOrderDoctors { id_work_order = order.id_work_order, Doctor = new Doctor { name = "Dr. Ramon Soto" } });
        var exam = db.Row(new Exam { name = "QUIMICA SANGUINEA", abbreviation = "QS", Section = new Section { name = "QUIMICA" }, Specimen = new Specimen { name = "SUERO" } });
        // The price of 116 includes tax, so tickets split it into 100 plus 16 of tax.
        var woe = db.Row(new WorkOrderExam { id_work_order = order.id_work_order, id_exam = exam.id_exam, id_estatus_exam = 6, Price = new Price { price = 116 }, enable_tax = true });
        var result = db.Row(new WorkOrderExamResult { id_exam = exam.id_exam, id_work_order_exam = woe.id_work_order_exam, release_date = DateTime.Now, id_user = user.id_user });
        var analyte = db.Row(new Analyte { id_exam = exam.id_exam, name = "Glucosa", unit = "mg/dL", print = true, required = true, id_type_analyte_alt = 2 });
        // Three integer digits and one decimal make a capture of 120.5 print as "120.5".
        db.Row(new AnalyteNumber { id_analyte = analyte.id_analyte, integers = 3, decimals = 1 });
        var range = db.Row(new AnalyteAgeGenderRange { id_analyte = analyte.id_analyte, is_active = true });
        // 120.5 lies above 70-100, which the medical view reports as the "danger" alert.
        var alert = db.Row(new AnalyteNumberAlert { id_analyte_age_gender_range = range.id_analyte_age_gender_range, normal_min = 70, normal_max = 100, is_active = true });
        // The text alert is linked through the capture's ids_analyte_text_alerts, a JSON array of
        // ids such as "[5]".
        var text = db.Row(new AnalyteTextAlert { id_analyte_age_gender_range = range.id_analyte_age_gender_range, text = "Hiperglucemia", is_active = true });
        // The comment prints as "NOTA: en ayunas", and print_chart lets the history chart plot
        // this value.
        db.Row(new WorkOrderExamAnalyte { id_work_order_exam_result = result.id_work_order_exam_result, id_analyte = analyte.id_analyte, number = 120.5f, comments = "en ayunas",
            id_analyte_number_alert = alert.id_analyte_number_alert, ids_analyte_text_alerts = "[" + text.id_analyte_text_alert + "]",
            id_user_validation = user.id_user, date_validation = DateTime.Now, print_chart = true });
        // This text alert belongs to the exam rather than to a range, and it prints as a general
        // reference line.
        db.Row(new ExamTextAlert { id_exam = exam.id_exam, text = "Referencia global de quimica" });
        return Task.FromResult(order);
    });

    /// <summary>
    /// Joins each page's words with spaces and the pages with newlines, so splitting the result on
    /// '\n' gives one string per page.
    /// </summary>
    public static string PdfText(string path)
    {
        using var pdf = PdfDocument.Open(path);
        return string.Join("\n", pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
    }

    /// <summary>Every QR code or bar code drawn in the PDF, decoded.</summary>
    public static List<string> PdfCodes(string path)
    {
        // Each embedded image is decoded separately, and at most one code is read from each.
        using var pdf = PdfDocument.Open(path);
        var found = new List<string>();
        foreach (var image in pdf.GetPages().SelectMany(p => p.GetImages()))
        {
            // PNG where PdfPig can make one, else the stream as stored (the JPEGs wkhtmltopdf writes).
            using var bitmap = new Bitmap(new MemoryStream(image.TryGetPng(out var png) ? png : image.RawBytes.ToArray()));
            // Builds an 8-bit gray buffer, one byte per pixel, by scaling GetBrightness (0 to 1)
            // up to 0-255.
            var gray = new byte[bitmap.Width * bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    gray[y * bitmap.Width + x] = (byte)(bitmap.GetPixel(x, y).GetBrightness() * 255);
            // MultiFormatReader tries every format it knows. The HybridBinarizer turns the gray
            // levels into black and white before decoding.
            var qr = new ZXing.MultiFormatReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(
                new ZXing.RGBLuminanceSource(gray, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8))));
            // decode gives null when an image holds no code, so photos and logos add nothing to
            // the list.
            if (qr != null) found.Add(qr.Text);
        }
        return found;
    }

    [Fact]
    public async Task MakeResult_writes_the_patients_released_results_and_the_QR_link()
    {
        // Seeds an order under NIM R1001, whose password is PR1001.
        var order = await ReleasedOrder(factory, "R1001");
        // MakeResult returns only a file name, and the PDF itself is written under Storage/Temp.
        var name = await factory.Call<IPrintResultService, string>(s => s.MakeResult("R1001", 0));

        var file = Path.Combine("Storage", "Temp", name);
        // The QR code carries the results link built from the NIM and the order's password.
        Assert.Contains("http://127.0.0.1:5080/consultar-resultados/R1001/PR1001", PdfCodes(file));
        var text = PdfText(file);
        // Patient, doctor, exam, value, unit, range, both text alerts, the capture note and the
        // single-page footer must all appear in the text.
        foreach (var expected in new[] { "Lucia Perez Gomez", "Dr. Ramon Soto", "QUIMICA SANGUINEA", "Glucosa", "120.5", "mg/dL", "70 - 100", "Hiperglucemia", "NOTA: en ayunas", "Referencia global de quimica", "Página 1 de 1" })
            Assert.Contains(expected, text);

        // the age counts whole years, or months under one year
        foreach (var (birthday, age) in new[] { (DateTime.Today.AddYears(-30).AddDays(1), "Edad: 29 año(s)"), (DateTime.Today.AddYears(-1).AddDays(1), "Edad: 11 meses") })
        {
            // Overwrites the patient's birthday before regenerating. Today minus 30 years plus one
            // day means the 30th birthday is tomorrow, giving 29 years. Today minus 1 year plus
            // one day gives 11 months.
            await factory.Data(async db => { (await db.Patients.FindAsync(order.id_patient))!.birthday = birthday; return await db.SaveChangesAsync(); });
            Assert.Contains(age, PdfText(Path.Combine("Storage", "Temp", await factory.Call<IPrintResultService, string>(s => s.MakeResult("R1001", 0)))));
        }

        // forty more values fill a second page: each page counts two
        await factory.Data(db =>
        {
            // The order has exactly one result row, and the forty new captures are hung on it.
            var r = db.WorkOrderExamResult.Single(x => x.WorkOrderExam.id_work_order == order.id_work_order);
            // Each new analyte is printable and validated, which pushes the report onto a second
            // page.
            foreach (var i in Enumerable.Range(1, 40))
                db.Row(new WorkOrderExamAnalyte { id_work_order_exam_result = r.id_work_order_exam_result, number = i, id_user_validation = r.id_user, Analyte = new Analyte { id_exam = r.id_exam, name = "Analito " + i, print = true } });
            return Task.FromResult(r);
        });
        text = PdfText(Path.Combine("Storage", "Temp", await factory.Call<IPrintResultService, string>(s => s.MakeResult("R1001", 0))));
        // Cuts each page's text from "Página" and keeps 13 characters, exactly the length of
        // "Página 1 de 2".
        Assert.Equal(new[] { "Página 1 de 2", "Página 2 de 2" }, text.Split('\n').Select(p => p[p.IndexOf("Página")..][..13]));
    }

    [Fact]
    public async Task MakeResult2_paints_the_same_results_and_an_unknown_nim_is_not_found()
    {
        await ReleasedOrder(factory, "R1002");
        // MakeResult2 is the second report layout, checked here for the same patient, exam and
        // result fields.
        var text = PdfText(Path.Combine("Storage", "Temp", await factory.Call<IPrintResultService, string>(s => s.MakeResult2("R1002", 0, false))));
        foreach (var expected in new[] { "Lucia Perez Gomez", "QUIMICA SANGUINEA", "Glucosa", "120.5", "mg/dL", "70 - 100", "Hiperglucemia" })
            Assert.Contains(expected, text);
        // An unknown NIM makes both layouts throw KernelNotFoundException instead of producing a
        // file.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPrintResultService, string>(s => s.MakeResult("NOPE", 0)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPrintResultService, string>(s => s.MakeResult2("NOPE", 0, false)));
    }

    [Fact]
    public async Task MakeResultMicrobiology_prints_the_sample_and_its_isolated_bacterium()
    {
        // A micro order made by CreteMicro from a sampled quote; its count and a bacterium captured, validated and released.
        var lab = await TrackingTests.Seed(factory, "MIC00002");
        var (method, examMethod, analyte, type, bacterium, cash, price) = await factory.Data(db =>
        {
            // Statuses 1 to 6 are created only when absent, since other tests may already have
            // inserted some of them.
            foreach (var id in new[] { 1, 2, 3, 4, 5, 6 })
                if (!db.Status.Any(x => x.id_estatus == id))
                    db.Row(new Status { id_estatus = id, name = "S" + id });
            var method = db.Row(new Method { name = "Vaciado en placa", code = "VP" });
            var examMethod = db.Row(new ExamMethod { id_exam = lab.Exam.id_exam, id_method = method.id_method, name = "Vaciado", code = "VP", firstOption = true, is_active = true });
            // The microbiology analyte is numeric with one decimal, so a capture of "120" prints
            // as "120.0".
            var analyte = db.Row(new Analyte { id_exam = lab.Exam.id_exam, name = "Mesofilos aerobios", print = true, id_type_analyte_alt = 3, TypeAnalyte = new TypeAnalyte { name = "Numerico" }, AnalyteNumber = new AnalyteNumber { integers = 3, decimals = 1 } });
            // Returns the ids the quote, capture and validation calls need, creating the sample
            // type, bacterium, payment method and price on the way.
            return Task.FromResult((method.id_method, examMethod.id_exam_method, analyte.id_analyte, db.Row(new TypeSamples { name = "AGUA", abbreviation = "AG" }).id_mic_type_sample,
                db.Row(new Bacterium { bacterium = "Escherichia coli", gram = "neg", Morphology = new Morphology { morphology = "bacilo" } }).id_mic_bacterium,
                db.Row(new PayMethod { name = "EFECTIVO" }).id_pay_method, db.Row(new Price { id_exam = lab.Exam.id_exam, price = 100 }).id_price));
        });
        // A sampling quote with one water sample for the lab's exam at 100, with no discount.
        var quote = await factory.Call<IQuoterDeterminationsService, QuoterReturn>(s => s.Create(new CreateQuoterModel { id_patient = lab.Order.id_patient, id_branch = lab.Order.id_branch, is_sampling = true, date_sample = "2025-03-10", observations = "pozo",
            list_type_samples = [new ListTypeSamples { id = type, cant = 1, name_human = "ANA", list_determinations = [new() { id_exam = lab.Exam.id_exam, id_price = price, price = 100, price_discount = 100, list_nom = [] }] }] }, lab.User.id_user));
        // The sample must be marked as collected and saved before CreteMicro converts the quote
        // into an order.
        var form = await factory.Call<IQuoterDeterminationsService, DataSampling>(s => s.DetailQuoter(quote.code));
        form.samples[0].not_collected = false;
        await factory.Call<IQuoterDeterminationsService, DataSampling>(s => s.SaveQuoter(form));
        // Paying 100 in cash covers the single determination's price of 100.
        Assert.Equal("OK", await factory.Call<IWorkOrderService, string>(s => s.CreteMicro(new CreateMicroModel { id_quoter = quote.id_quoter, id_branch = lab.Order.id_branch, listPayMethods = [new() { id_pay_method = cash, amount = 100 }] }, lab.User.id_user)));
        // SingleAsync assumes this is the only microbiology order in the shared database.
        var woe = await factory.Data(db => db.WorkOrderExam.Include(x => x.workOrder).SingleAsync(x => x.workOrder.is_micro));
        // Captures the count and the isolated bacterium in one call, along with its text quantity
        // "Abundante".
        await factory.Call<IExamService, List<ItemAnalyteCapture>>(s => s.SaveCapture(new SaveCapture { id_work_order = woe.id_work_order,
            analytes_capture = [new() { id = analyte, capture = "120", id_exam = woe.id_exam, id_work_order_exam = woe.id_work_order_exam, id_type_analyte = 3, sub_id = "", id_exam_method_main = method, id_exam_method = examMethod, id_app_code_or_method_exam = examMethod }],
            bacteriums_capture = [new() { id_bacterium = bacterium, id_work_order_exam = woe.id_work_order_exam, cantidad_texto = "Abundante", cantidad_unidades = "" }] }, lab.User.id_user));
        // The same release request serves both the analyte validation and the final release.
        var release = new ReleaseExam { id_work_order_exam = woe.id_work_order_exam, id_exam = woe.id_exam, id_analyte = analyte, sub_id = "" };
        await factory.Call<IExamService>(s => s.ValidateAnalyte(release, lab.User.id_user));
        // The bacterium id travels in the request's id_analyte field.
        await factory.Call<IBacteriumService>(s => s.ValidateBacterium(new ReleaseExam { id_work_order_exam = woe.id_work_order_exam, id_exam = woe.id_exam, id_analyte = bacterium }, lab.User.id_user));
        // The release happens after both the analyte and the bacterium are validated.
        await factory.Call<IExamService, bool>(s => s.ReleaseExam(release, lab.User.id_user));
        // The clinical and the sanitary microbiology reports must both show the quote code, the
        // bacterium, its quantity and the count.
        foreach (var make in new Func<IPrintResultService, Task<string>>[] { s => s.MakeResultMicrobiology(woe.workOrder.nim), s => s.MakeResultMicrobiologySanitary(woe.workOrder.nim) })
        {
            var text = PdfText(Path.Combine("Storage", "Temp", await factory.Call(make)));
            foreach (var expected in new[] { quote.code, "Escherichia coli", "Abundante", "Mesofilos aerobios", "120.0" })
                Assert.Contains(expected, text);
        }
    }

    [Fact]
    public async Task Medical_results_need_the_orders_password()
    {
        await ReleasedOrder(factory, "R1003");
        // R1003's password is PR1003.
        var view = await factory.Call<IPrintResultService, MedicalResultsView>(s => s.get_MedicalResults("R1003", "PR1003"));
        var analyte = Assert.Single(Assert.Single(view.lista_examenes).listAnalytes);
        // The view formats the value as text, flags it "danger" for lying above 100, and shows the
        // range as "70 - 100".
        Assert.Equal(("Lucia Perez Gomez", "120.5", "danger", "70 - 100"), (view.WorkOrderPrintResultCaptureView.name_patient, analyte.result, analyte.alert, analyte.range));
        Assert.Equal(new[] { "Hiperglucemia" }, analyte.text_alerts);
        // A wrong password is reported as not found, not as a separate error.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPrintResultService, MedicalResultsView>(s => s.get_MedicalResults("R1003", "wrong")));
    }

    [Fact]
    public async Task Analyte_lines_take_their_range_alerts_and_observations_from_the_validated_captures()
    {
        var order = await ReleasedOrder(factory, "R1004");
        var (result, gender) = await factory.Data(db =>
        {
            var r = db.WorkOrderExamResult.Single(x => x.WorkOrderExam.id_work_order == order.id_work_order);
            // The Urea range is tied to the patient's own gender, so it applies to this patient.
            var g = db.Patients.Single(x => x.id_patient == order.id_patient).id_gender!.Value;
            var urea = db.Row(new Analyte { id_exam = r.id_exam, name = "Urea", unit = "mg/dL", print = true, position = 2 });
            // Days 0 to 60000 cover the patient's age, about 13,000 days for a 1990 birthday.
            var range = db.Row(new AnalyteAgeGenderRange { id_analyte = urea.id_analyte, id_gender = g, days_from = 0, days_to = 60000, is_active = true });
            db.Row(new AnalyteNumberAlert { id_analyte_age_gender_range = range.id_analyte_age_gender_range, normal_min = 15, normal_max = 40, is_active = true });
            // Three captures: Urea 10 validated, a text-only "Nota" validated, and Colesterol 300
            // left unvalidated.
            foreach (var (name, number, text, validated) in new[] { ("Urea", (float?)10, (string?)null, true), ("Nota", null, "Muestra lipemica", true), ("Colesterol", 300f, null, false) })
                db.Row(new WorkOrderExamAnalyte { id_work_order_exam_result = r.id_work_order_exam_result, number = number, text = text, id_user_validation = validated ? r.id_user : null,
                    id_analyte = name == "Urea" ? urea.id_analyte : db.Row(new Analyte { id_exam = r.id_exam, name = name, print = true, position = 3 }).id_analyte });
            return Task.FromResult((r, g));
        });
        // The birthday, gender and patient passed here let the service pick the matching age and
        // gender range.
        var lines = await factory.Call<IPrintResultService, List<AnalytePrint>>(s => s.GetAnalytePrint(result.id_work_order_exam_result, result.id_exam, false, false, new DateTime(1990, 5, 1), gender, order.id_patient!.Value));

        // Colesterol is missing because its capture was never validated. The other lines follow
        // analyte position, with Glucosa first.
        Assert.Equal(new[] { "Glucosa", "Urea", "Nota" }, lines.Select(x => x.name));
        // 10 lies below 15-40, giving "warning". Urea has no text alerts or chart link.
        Assert.Equal(("10", "15 - 40", "warning", null, null), (lines[1].result, lines[1].range, lines[1].alert, lines[1].text_alerts, lines[1].url_chart));
        // A capture with only text becomes an observation line whose result is the text and whose
        // range is empty.
        Assert.Equal(("Muestra lipemica", true, ""), (lines[2].result, lines[2].is_observation, lines[2].range));
    }

    [Fact]
    public async Task Print_lists_take_released_exams_stamp_their_first_print_and_follow_the_selection()
    {
        var order = await ReleasedOrder(factory, "R1005");
        // A local helper. Leaving exams out sends null, which means no exam selection.
        Task<ListTestPrintResults> List(bool is_printed, List<ListExamPrintView>? exams = null, int ban = 0) =>
            factory.Call<IPrintResultService, ListTestPrintResults>(s => s.GetListCapturesPrintNew(order.id_work_order, order.id_patient!.Value, new DateTime(1990, 5, 1), 1, is_printed, ban, exams!));

        // The preview lists the released exam and stamps first_impresion on its result row.
        var preview = await List(false);
        Assert.Equal("QUIMICA SANGUINEA", Assert.Single(preview.ListExams).name);
        Assert.NotNull(await factory.Data(db => Task.FromResult(db.WorkOrderExamResult.Single(x => x.WorkOrderExam.id_work_order == order.id_work_order).first_impresion)));
        // A selection naming exam id -1 matches nothing, so the list comes back empty.
        Assert.Empty((await List(false, new() { new ListExamPrintView { id_exam = -1 } })).ListExams);

        // The exam log is a JSON array of entries. This one records status 6 for the order's only
        // exam.
        await factory.Data(db => { db.WorkOrderExamLog.Add(new WorkOrderExamLogs { id_work_order = order.id_work_order, logs = "[{\"id_estatus\":6}]",
            id_work_order_exam = db.WorkOrderExam.Single(x => x.id_work_order == order.id_work_order).id_work_order_exam }); return db.SaveChangesAsync(); });
        Assert.Single((await List(true, ban: 1)).ListExams); // released (6, Release_status): printed as well as previewed
        Assert.Single((await List(true)).ListExams); // printed (9, Release_status): printed again
    }

    [Fact]
    public async Task History_chart_plots_the_patients_validated_values()
    {
        var order = await ReleasedOrder(factory, "R1006");
        // Single works because ReleasedOrder creates a new exam with one analyte each time.
        var analyte = await factory.Data(db => Task.FromResult(db.Analytes.Single(x => x.Exam!.id_exam == db.WorkOrderExam.Single(w => w.id_work_order == order.id_work_order).id_exam)));
        // HistoryResultChart returns the chart's JSON URL-encoded, so it is decoded before
        // deserializing.
        var chart = JsonConvert.DeserializeObject<ChartLineViewModel>(System.Web.HttpUtility.UrlDecode(
            await factory.Call<IPrintResultService, string>(s => s.HistoryResultChart(order.id_patient!.Value, analyte.id_exam, analyte.id_analyte))))!;
        var series = Assert.Single(chart.data.datasets);
        // The patient has one validated capture of this analyte, so the line has the single point
        // 120.5.
        Assert.Equal(("line", "Glucosa", 120.5f), (chart.type, series.label, Assert.Single(series.data)));
    }

    /// <summary>The mail the SMTP sink received with this subject (stubs/mailbox/new).</summary>
    public static MimeMessage Mail(string subject) =>
        Directory.GetFiles(Path.Combine(KernelFactory.HostFolder, "..", "stubs", "mailbox", "new"))
            .Select(f => MimeMessage.Load(f)).Single(m => m.Subject == subject);

    /// <summary>
    /// The three send methods cover a plain notice, a report with one PDF, and an invoice with a
    /// PDF and its XML.
    /// </summary>
    [Fact]
    public async Task Emails_carry_the_template_the_content_and_their_attachments()
    {
        var content = new HtmlDocument();
        content.LoadHtml("<p>Sus resultados estan listos</p>");
        // Eight hex characters from a new GUID make subjects and file names unique, so Mail's
        // Single finds only this run's messages.
        var stamp = Guid.NewGuid().ToString("N")[..8];
        // The report is looked up under Storage/Temp and the invoice files under Storage/Invoices.
        File.WriteAllText(Path.Combine("Storage", "Temp", stamp + ".pdf"), "%PDF-1.4 report");
        File.WriteAllText(Path.Combine("Storage", "Invoices", stamp + ".pdf"), "%PDF-1.4 invoice");
        File.WriteAllText(Path.Combine("Storage", "Invoices", stamp + ".xml"), "<cfdi/>");

        await factory.Call<IEmailService>(async s =>
        {
            // The first argument is passed as null for the plain notice.
            await s.SendEmail(null!, "paciente@localhost", "aviso " + stamp, content.DocumentNode.ChildNodes);
            await s.SendEmailReport("", "paciente@localhost", "reporte " + stamp, content.DocumentNode.ChildNodes, stamp + ".pdf");
            await s.SendEmailReportInvoce("", "cliente@localhost", "factura " + stamp, content.DocumentNode.ChildNodes, stamp + ".pdf", stamp + ".xml");
        });

        var notice = Mail("aviso " + stamp);
        // The sender is the laboratory's configured address, and the only recipient is the
        // patient.
        Assert.Equal(("laboratorio@localhost", "paciente@localhost"), (notice.From.Mailboxes.Single().Address, notice.To.Mailboxes.Single().Address));
        // The HTML content is inserted inside the template's email-body div.
        Assert.Contains("<div class=\"email-body\"><p>Sus resultados estan listos</p></div>", notice.HtmlBody);
        Assert.Equal(new[] { stamp + ".pdf" }, Mail("reporte " + stamp).Attachments.Select(a => ((MimePart)a).FileName));
        Assert.Equal(new[] { stamp + ".pdf", stamp + ".xml" }, Mail("factura " + stamp).Attachments.Select(a => ((MimePart)a).FileName));
        // A template file that does not exist raises FileNotFoundException before anything is
        // sent.
        await Assert.ThrowsAsync<FileNotFoundException>(() => factory.Call<IEmailService>(s => s.SendEmail("", "x@localhost", "x", content.DocumentNode.ChildNodes, "missing.html")));
    }

    [Fact]
    public async Task Stickers_get_a_page_each_with_the_shortened_name_and_the_bar_code()
    {
        // The long five-word name checks shortening. The bar code text is the NIM plus "01".
        var sticker = (string nim, string exam) => new Sticker25X55InfoViewModel { name = "Ana Maria Lopez Garcia Ruiz", nim = nim, codebar = nim + "01", exam_name = exam, branch_name = "MATRIZ", date = "13/12/2026" };
        // Two stickers must come out as two pages, in the order given.
        var name = await factory.Call<IStickerService, string>(s => Task.FromResult(s.makeSticker25mmX55mm(new() { sticker("S3001", "BIOMETRIA"), sticker("S3001", "ORINA") })));

        var file = Path.Combine("Storage", "Stickers", name);
        using (var pdf = PdfDocument.Open(file))
            Assert.Equal(new[] { "BIOMETRIA", "ORINA" }, pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).Select(t =>
            {
                // The first three words stay whole and the last two become initials: "Ana Maria
                // Lopez Garcia Ruiz" becomes "Ana Maria Lopez G. R.".
                Assert.Contains("Ana Maria Lopez G. R.", t);
                Assert.Contains("S3001", t);
                // Maps each page to its exam so the assertion also checks page order.
                return t.Contains("BIOMETRIA") ? "BIOMETRIA" : "ORINA";
            }));
        // Each page carries the bar code S300101.
        Assert.Equal(new[] { "S300101", "S300101" }, PdfCodes(file));
    }

    [Fact]
    public async Task A_printed_report_logs_each_exam_through_the_exam_service()
    {
        var order = await ReleasedOrder(factory, "R1007");
        // The print-preview status must exist before the exam service can log it.
        await factory.Data(db => Task.FromResult(db.Row(new Status { id_estatus = (int)TransactionLogs.PrintPreview, name = "Impreso" })));
        // Passing 1 and true makes MakeResult log each printed exam.
        await factory.Call<IPrintResultService, string>(s => s.MakeResult("R1007", 1, true));
        var log = await factory.Data(db => Task.FromResult(db.WorkOrderExamLog.Single(x => x.id_work_order == order.id_work_order)));
        // The order's log holds one entry, carrying the print-preview status.
        Assert.Equal((int)TransactionLogs.PrintPreview, JsonConvert.DeserializeObject<List<Kernel.Domain.DTO.Configuration.ExamsLogs.ExamLog>>(log.logs!)!.Single().id_estatus);
    }

    [Fact]
    public async Task Tickets_and_tube_labels_of_an_order()
    {
        // A NIM is the branch code, six digits and a consecutive.
        var order = await ReleasedOrder(factory, "T52612130001");
        // makeTicket and makeTicketWOUpdate must produce the same content.
        foreach (var make in new Func<IPrintTicketService, Task<string>>[] { s => s.makeTicket(order.id_work_order), s => s.makeTicketWOUpdate(order.id_work_order) })
        {
            // Ticket services return the name without its extension, so ".pdf" is appended.
            var file = Path.Combine("Storage", "Temp", await factory.Call(make) + ".pdf");
            // The ticket's QR link is built from the NIM and its password, PT52612130001.
            Assert.Contains("http://127.0.0.1:5080/T52612130001/PT52612130001", PdfCodes(file));
            var text = PdfText(file);
            // The taxed price of 116 appears as 100 before tax, 16 of tax and 116 in total.
            foreach (var expected in new[] { "T52612130001", "Lucia Perez Gomez", "QUIMICA SANGUINEA", "$100.00", "$16.00", "$116.00" })
                Assert.Contains(expected, text);
        }
        // Tube labels print the surname first, the exam's abbreviation, and a bar code beginning
        // with the NIM.
        foreach (var make in new Func<IPrintTicketService, Task<string>>[] { s => s.printStickers(order.id_work_order), s => s.printStickersWOUpdate(order.id_work_order) })
        {
            var file = Path.Combine("Storage", "Stickers", await factory.Call(make));
            Assert.Contains("Perez Gomez Lucia", PdfText(file));
            Assert.Contains("QS", PdfText(file));
            Assert.StartsWith("T52612130001", Assert.Single(PdfCodes(file)));
        }
        // An order id that does not exist throws KernelNotFoundException.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPrintTicketService, string>(s => s.makeTicket(-1)));

        // A curve bundle is priced from its curve, net of tax: 232 gives 200 (its list price is 580)
        var curve = await ReleasedOrder(factory, "T52612130002");
        await factory.Data(db =>
        {
            // A profile flagged as a curve is priced from its exam's curves rather than from its
            // list price.
            var profile = db.Row(new Profile { code = "CTG", name = "CURVA DE TOLERANCIA", is_curve = true });
            var bundle = db.Row(new WorkOrderProfile { id_work_order = curve.id_work_order, id_profile = profile.id_profile, ProfilePrice = new ProfilePrices { id_profile = profile.id_profile, price = 580 } });
            // The curve JSON says three samplings at 232. 232 / 1.16 = 200, which is what the
            // ticket prints.
            return Task.FromResult(db.Row(new WorkOrderExam { id_work_order = curve.id_work_order, id_exam = db.WorkOrderExam.First(x => x.id_work_order == curve.id_work_order).id_exam,
                id_work_order_profile = bundle.id_work_order_profile, curves = "[{\"number_sampling\":3,\"price\":232}]" }));
        });
        foreach (var make in new Func<IPrintTicketService, Task<string>>[] { s => s.makeTicket(curve.id_work_order), s => s.makeTicketWOUpdate(curve.id_work_order) })
            Assert.Contains("$200.00", PdfText(Path.Combine("Storage", "Temp", await factory.Call(make) + ".pdf")));
    }
}

/// <summary>The host named lab-two gets the 58 mm ticket (ICreatePdfUtility.MakeTicket58mm).</summary>
public class Ticket58Tests : IClassFixture<KernelFactory>
{
    /// <summary>
    /// The same kind of fixture as PrintTests, but a separate instance for this class.
    /// </summary>
    private readonly KernelFactory factory;

    public Ticket58Tests(KernelFactory factory)
    {
        this.factory = factory;
        // Runs before every test and points the server host at lab-two, which switches tickets to
        // the 58 mm layout.
        factory.Settings["Server:UrlHost"] = "https://lab-two.example";
    }

    [Fact]
    public async Task The_58mm_ticket_holds_the_order()
    {
        var order = await PrintTests.ReleasedOrder(factory, "T62612130001");
        // One cash payment of 200 marked fully paid, more than the order's 116.
        await factory.Data(db => Task.FromResult(db.Row(new WorkOrderPayments { id_work_order = order.id_work_order, amount = 200, fully_paid = true, PayMethod = new PayMethod { name = "EFECTIVO" } })));
        // Both ticket methods must show the order, the patient, the exam and the payment summary.
        foreach (var make in new Func<IPrintTicketService, Task<string>>[] { s => s.makeTicket(order.id_work_order), s => s.makeTicketWOUpdate(order.id_work_order) })
        {
            var text = PrintTests.PdfText(Path.Combine("Storage", "Temp", await factory.Call(make) + ".pdf"));
            foreach (var expected in new[] { "T62612130001", "Lucia", "QUIMICA SANGUINEA", "A pagar: $116.00 Anticipo: $116.00 Saldo: $0.00" }) // paid 200 of 116
                Assert.Contains(expected, text);
        }
    }
}
