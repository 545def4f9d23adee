/*
 * Exercises the invoicing service end to end against the factory's data context. Order seeds a
 * branch, the CFDI catalogs and a patient's work order with one taxed exam. Model turns that seed
 * into a create request, and Stamp sends it through CreateOrUpdateInvoice and reads the saved
 * Invoices row back. Another adds a further exam to the same order, so a second invoice or a
 * two-line pre-invoice can come from one seed. Every test seeds its own order under a distinct nim
 * because the class fixture's factory is one instance shared by all tests. The last test points a
 * second factory at a local HTTP listener to see what is sent for stamping and how an error answer
 * is handled.
 */
using System.Net;
using System.Net.Sockets;
using System.Web;
using HtmlAgilityPack;
using Kernel.Domain.DTO.Configuration.Invoices;
using Kernel.Domain.DTO.Configuration.PreInvoice;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.CfdiCatalogs;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Kernel.Tests;

public class InvoiceTests(KernelFactory factory) : IClassFixture<KernelFactory>
{
    /// <summary>
    /// Carries the generated ids of the seeded rows, plus the nim, from Order to Model, Stamp and
    /// Another; Another uses a with-expression to replace only woe with a new exam row.
    /// </summary>
    public record Seed(int branch, int line, int coin, int pay, int regime, int use, int user, int patient, int order, int woe, string nim, int unit, int cls);

    /// <summary>A branch with its series "A" from folio 100, the CFDI catalogs, and a patient's order with one exam of 116 (tax included).</summary>
    public static Task<Seed> Order(KernelFactory factory, string nim, bool series = true) => factory.Data(db =>
    {
        // Rows are created before the rows that point at them, since the ids read back here become
        // the foreign keys of the branch, order and exam rows.
        var line = db.Row(new CommercialLine { long_name = "Laboratorio Central", type_person = true });
        var branch = db.Row(new Branch { name = "Matriz", id_commercial_line = line.id_commercial_line });
        if (series)
            db.Row(new InvoiceSettings { id_branch = branch.id_branch, serie = "A", initial_folio = 100, is_default = true, TypeDocument = new TypeDocument { code = "I", name = "Ingreso" } });
        var coin = db.Row(new Coins { code = "MXN", name = "Peso", decimals = 2 });
        var pay = db.Row(new PayMethod { abbreviation = "01", name = "Efectivo" });
        var regime = db.Row(new TaxRegime { code = "605", name = "Sueldos" });
        var use = db.Row(new UseCfdi { code = "G03", description = "Gastos en general" });
        var patient = db.Row(new Patient { name = "Lucia", paternal_surname = "Perez", maternal_surname = "Gomez", email = "lucia@localhost", type_person = 1 });
        // created_at set to now lets the company-and-date search of GetDetailOrdersForGlobal find
        // this order among today's.
        var order = db.Row(new WorkOrder { nim = nim, id_patient = patient.id_patient, id_branch = branch.id_branch, created_at = DateTime.Now });
        var unit = db.Row(new CfdiUnits { code = "E48", name = "Unidad de servicio" });
        var cls = db.Row(new ClasesProductServices { code = "85121800", name = "Laboratorios medicos" });
        // The exam price of 116 includes tax with enable_tax on, so it splits into 100 net plus 16
        // tax at 16 %; Model sends exactly that split.
        var woe = db.Row(new WorkOrderExam { id_work_order = order.id_work_order, enable_tax = true, exam = new Exam { code = "QS", name = "QUIMICA" }, Price = new Price { price = 116, from = DateTime.Today } });
        return Task.FromResult(new Seed(branch.id_branch, line.id_commercial_line, coin.id_coin, pay.id_pay_method, regime.id_tax_regime, use.id_use_cfdi, order.id_user, patient.id_patient, order.id_work_order, woe.id_work_order_exam, nim, unit.id_unit, cls.id_class_product_service));
    });

    /// <summary>
    /// Builds a single-line income ("I") request paid in one payment ("PUE") and reuses the seed's
    /// regime for both issuer and receptor; the line's 100 + 16 gives the 116 total that the XML
    /// and the lists are checked against.
    /// </summary>
    public static CreateViewModel Model(Seed s) => new()
    {
        id_branch = s.branch, id_patient = s.patient, id_commercial_line = s.line, id_tax_regime_issuing = s.regime, id_tax_regime_receptor = s.regime,
        id_use_cfdi = s.use, id_pay_form = s.pay, id_coin = s.coin, id_user = s.user, name_pay_method = "PUE", expedition_place = "64000",
        name_issuing = "Laboratorio Central", rfc_issuing = "LCE010101AAA", postal_code_issuing = "64000", name_receptor = "Lucia Perez Gomez",
        rfc_receptor = "PEGL900501AB1", postal_code_receptor = "64010", email_receptor = "lucia@localhost", payment_conditions = "", type_change_coin = 1,
        additional_comments = "", type_document = "I", type_invoice_company = "1",
        listInvoiceDetails = [new() { id_work_order = s.order, id_work_order_exam = s.woe, id_unit = s.unit, id_class_product_service = s.cls, product_code_service = "85121800", code_unit = "E48", name_unit = "Servicio", nim = s.nim, description = "QS QUIMICA", price = 100, price_tax = 16 }]
    };

    /// <summary>
    /// Creates through the service, then reads the saved row by the returned id; with preview true
    /// the call leaves a pre-invoice that takes a folio but is not stamped.
    /// </summary>
    private Task<Invoices> Stamp(Seed s, bool preview = false) => factory.Data(async db =>
    {
        var id = (await factory.Call<IInvoicesService, DetailViewModel>(x => x.CreateOrUpdateInvoice(Model(s), preview))).id_invoice;
        return await db.Invoice.SingleAsync(x => x.id_invoice == id);
    });

    /// <summary>The seed with one more exam of 116 on its order.</summary>
    private Task<Seed> Another(Seed s) => factory.Data(db => Task.FromResult(s with { woe = db.Row(new WorkOrderExam { id_work_order = s.order,
        id_exam = db.WorkOrderExam.Single(x => x.id_work_order_exam == s.woe).id_exam, enable_tax = true, Price = new Price { price = 116, from = DateTime.Today } }).id_work_order_exam }));

    /// <summary>
    /// Saved PDF and XML names are relative to Storage/Invoices under the working directory.
    /// </summary>
    private static string Stored(string name) => Path.Combine("Storage", "Invoices", name);

    [Fact]
    public async Task Stamping_saves_the_invoice_with_its_folio_PDF_and_XML_and_marks_the_order_invoiced()
    {
        // This is the first invoice of the seed's series, so it takes the initial folio 100.
        var first = await Stamp(await Order(factory, "F1001"));

        // Status 1 is the stamped state, listed as "Timbrada" further on, and the receptor name
        // comes back upper-cased although the request sent it in mixed case.
        Assert.Equal((1, true, "A", "100", "LUCIA PEREZ GOMEZ"), (first.status_invoice, first.is_paid, first.serie, first.folio, first.name_receptor));
        // The PDF shows series and folio joined, and the XML carries the same UUID that was saved
        // on the row.
        Assert.Contains("Factura A100", PrintTests.PdfText(Stored(first.name_pdf_invoice!)));
        Assert.Contains($"UUID=\"{first.UUID}\"", File.ReadAllText(Stored(first.name_xml_invoice!)));
        var order = await factory.Data(db => db.WorkOrder.Include(x => x.WorkOrderExams).SingleAsync(x => x.nim == "F1001"));
        Assert.True(order.is_invoiced && order.WorkOrderExams!.Single().is_invoiced);
        // One detail row is saved for each request line.
        Assert.Equal(1, await factory.Data(db => db.InvoiceDetails.CountAsync(x => x.id_invoice == first.id_invoice)));

        var body = new HtmlDocument();
        body.LoadHtml("<p>Su factura A100</p>");
        // The email goes out with the saved file names; the first argument is left empty.
        await factory.Call<IEmailService>(x => x.SendEmailReportInvoce("", "lucia@localhost", "Factura " + first.UUID, body.DocumentNode.ChildNodes, first.name_pdf_invoice!, first.name_xml_invoice!));
        // The message is found by its subject, and its attachments must be exactly the PDF and
        // then the XML, in that order.
        Assert.Equal(new[] { first.name_pdf_invoice, first.name_xml_invoice }, PrintTests.Mail("Factura " + first.UUID).Attachments.Select(a => ((MimeKit.MimePart)a).FileName));

        // Pre-invoices of two lines (patient, general public, company global) stamped with the second marked deleted:
        // only the first is kept and stamped.
        foreach (var (general, type, nim) in new[] { (false, "1", "F1002"), (true, "1", "F1003"), (false, "2", "F1004") })
        {
            // Each pass seeds its own order and adds a second exam line, so the pre-invoice starts
            // with two lines of 116.
            var seed = await Order(factory, nim);
            var model = Model(seed);
            model.listInvoiceDetails.Add(Model(await Another(seed)).listInvoiceDetails.Single());
            (model.is_general_public, model.year, model.type_invoice_company) = (general, 2026, type);
            model.listInvoiceDetails.ForEach(x => x.type_invoice_company = type);
            // The preview save returns the pre-invoice id; keeping it on the model turns the next
            // call into an update of that same pre-invoice.
            model.id_invoice = (await factory.Call<IInvoicesService, DetailViewModel>(x => x.CreateOrUpdateInvoice(model, true))).id_invoice;
            // Detail ids sorted ascending follow the order the lines were sent in, so ids[0]
            // belongs to the first line.
            var ids = await factory.Data(db => db.InvoiceDetails.Where(x => x.id_invoice == model.id_invoice).OrderBy(x => x.id_invoice_detail).Select(x => (int?)x.id_invoice_detail).ToListAsync());
            (model.listInvoiceDetails[0].id_invoice_detail, model.listInvoiceDetails[1].id_invoice_detail, model.listInvoiceDetails[1].is_deleted) = (ids[0], ids[1], true);
            // Without the preview flag this call stamps; the line marked deleted has to be dropped
            // first, leaving one detail and a total of 116.00 rather than 232.00.
            await factory.Call<IInvoicesService, DetailViewModel>(x => x.CreateOrUpdateInvoice(model));
            var kept = await factory.Data(db => db.InvoiceDetails.Include(x => x.Invoices).SingleAsync(x => x.id_invoice == model.id_invoice));
            Assert.Equal((ids[0], true), (kept.id_invoice_detail, File.ReadAllText(Stored(kept.Invoices!.name_xml_invoice!)).Contains("Total=\"116.00\"")));
        }
    }

    [Fact]
    public async Task Work_orders_to_invoice_are_found_by_patient_and_priced_net_of_tax()
    {
        var s = await Order(factory, "F5001");
        var company = await factory.Data(db =>
        {
            // The profile price of 348 includes tax like the exam's: 348 / 1.16 = 300 net and 48
            // tax. Its two exams, COL and TRI, carry no price of their own.
            var wop = db.Row(new WorkOrderProfile { id_work_order = s.order, profile = new Profile { code = "PL", name = "LIPIDOS" }, ProfilePrice = new ProfilePrices { price = 348 } });
            foreach (var code in new[] { "COL", "TRI" })
                db.Row(new WorkOrderExam { id_work_order = s.order, id_work_order_profile = wop.id_work_order_profile, enable_tax = true, exam = new Exam { code = code, name = code } });
            // The company is set on the tracked order after the company row is created, and
            // SaveChanges writes that change before the id is read back.
            db.WorkOrder.Single(x => x.id_work_order == s.order).id_company = db.Row(new Company { code = "F5C", name = "Empresa" }).id_company;
            db.SaveChanges();
            return Task.FromResult(db.WorkOrder.Single(x => x.id_work_order == s.order).id_company!.Value);
        });
        // The search text is partial and lower case; the listed component reads "nim / name" with
        // the first name upper-cased.
        var found = await factory.Call<IInvoicesService, List<ListFilterWorkOrders>>(x => x.GetFilterWorkOrders("lucia perez"));
        Assert.Contains(found, x => x.id_component == s.order && x.component.StartsWith("F5001 / LUCIA Perez Gomez"));

        var today = DateTime.Today.ToString("yyyy-MM-dd");
        // The one order, then the company's orders of the day; a profile is one line.
        foreach (var (id_company, id_work_order) in new[] { (0, s.order), (company, 0) })
        {
            // The first pass selects by order id with no company, the second by company with no
            // order id; both use today's range, and the single exam line and single profile line
            // come back either way.
            var lines = await factory.Call<IInvoicesService, List<ListDetailWorkOrder>>(x => x.GetDetailOrdersForGlobal(s.coin, id_company, today, today, id_work_order, "ADMISION", true));
            var line = lines.Single(x => x.id_work_order_profile == null);
            Assert.Equal((100m, 16m, 0m, "QS QUIMICA", "E48", "F5001"), (line.price, line.price_tax, line.retention, line.name, line.code_unit, line.nim));
            Assert.Equal(("PL LIPIDOS", 300m, 48m), lines.Where(x => x.id_work_order_profile != null).Select(x => (x.name, x.price, x.price_tax)).Single());
        }
        // An unknown coin id is reported as not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IInvoicesService, List<ListDetailWorkOrder>>(x => x.GetDetailOrdersForGlobal(-1, 0, today, today, s.order, "", false)));
    }

    [Fact]
    public async Task Invoices_are_listed_filtered_and_detailed()
    {
        var s = await Order(factory, "F6001");
        // One order gives two invoices: the stamped A100, and a pre-invoice on the extra exam that
        // takes folio A101.
        var stamped = await Stamp(s);
        var pre = await Stamp(await Another(s), preview: true);
        // Nothing stamps created_at on save (the data context sets no ICreate dates): date the rows for today's list.
        await factory.Data(db => db.Invoice.Where(x => x.id_branch == s.branch).ExecuteUpdateAsync(x => x.SetProperty(i => i.created_at, DateTime.Now)));

        var page = await factory.Call<IInvoicesService, Kernel.Domain.DTO.PageResult<ListInvoicesViewModel>>(x => x.GetListInvoices(new IPaginationUtility(), s.branch));
        // Newest first; the pre-invoice has no PDF yet, so its file_invoice is empty.
        Assert.Equal(new[] { (pre.id_invoice, (decimal?)116m, ""), (stamped.id_invoice, 116m, stamped.name_pdf_invoice!) }, page.Payload.Select(x => (x.id_invoice, x.total_invoice, x.file_invoice)));
        // PUE, folio 100 and today's date range together leave a single page.
        Assert.Equal(1, (await factory.Call<IInvoicesService, Kernel.Domain.DTO.PageResult<ListInvoicesViewModel>>(x => x.GetListInvoices(new IPaginationUtility(), s.branch, typePayMethod: "PUE", folio: "100", dateIni: DateTime.Today.ToString("yyyy-MM-dd"), dateEnd: DateTime.Today.ToString("yyyy-MM-dd")))).TotalPages);

        // getListInvoices, a separate lower-case method, matches the search "a100" to the series
        // and folio ignoring case; with pagination off it returns every match.
        var list = await factory.Call<IInvoicesService, Kernel.Domain.DTO.PageResult<ListInvoicesViewModel>>(x => x.getListInvoices(null!, null!, s.branch, null!, null!, null!, null!, null!, "a100", new IPaginationUtility { EnablePagination = false }));
        Assert.Equal(("A100", "Timbrada", 116.0, "MXN"), (list.results.Single().SerieFolio, list.results.Single().StatuaInvoice, list.results.Single().Total, list.results.Single().CodeCoin));

        // Type "I" with the patient id and no company lists only stamped invoices.
        var pending = await factory.Call<IInvoicesService, List<ListInvoices>>(x => x.FilterInvoices("I", null, s.patient));
        Assert.Equal(new[] { ("A100", 116.0, true) }, pending.Select(x => (x.folio, x.total, x.is_paid))); // the pre-invoice A101 is not stamped
        var detail = await factory.Call<IInvoicesService, ListFilterInvoices>(x => x.GetDetailInvoice(stamped.id_invoice));
        // A fully paid PUE invoice reports the first parciality, with 116 both previous and paid
        // and nothing outstanding.
        Assert.Equal((1, 116m, 116m, 0m, stamped.UUID), (detail.parciality_number, detail.previous_amount, detail.payment_amount, detail.outside_balance, detail.uuid));

        var header = await factory.Call<IInvoicesService, InvoiceHeaderViewModel>(x => x.GetInvoiceById(pre.id_invoice));
        // The pre-invoice header shows the patient as "FISICA" (type_person 1) and the issuing
        // line as "MORAL" (type_person true).
        Assert.Equal(("1", "LUCIA PEREZ GOMEZ", "FISICA", "MORAL"), (header.filter_type_billing, header.name_receptor, header.type_person, header.type_person_issuing));
        Assert.Equal(("QUIMICA", "Lucia Perez Gomez", 100m), (header.invoiceBodyDetails.Single().name_exam, header.invoiceBodyDetails.Single().name_patient, header.invoiceBodyDetails.Single().price));
        // GetInvoiceById reaches only pre-invoices; a stamped one is reported as not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IInvoicesService, InvoiceHeaderViewModel>(x => x.GetInvoiceById(stamped.id_invoice)));

        // A company's credit invoice with 1.25 % withholding: 353.81 + 56.61 - 4.42 = 406.00 is what is pending.
        var credit = Model(await Another(s));
        var company = await factory.Data(db => Task.FromResult(db.Row(new Company { code = "FCR", name = "Credito" }).id_company));
        (credit.id_patient, credit.id_company, credit.type_person_receptor, credit.name_pay_method) = (null, company, true, "PPD");
        (credit.listInvoiceDetails[0].price, credit.listInvoiceDetails[0].price_tax) = (353.81m, 56.61m);
        var withheld = (await factory.Call<IInvoicesService, DetailViewModel>(x => x.CreateOrUpdateInvoice(credit))).id_invoice;
        // Type "P" with the company id lists the invoices that can take a payment; the total shown
        // is net of the withholding.
        Assert.Equal(406.0, (await factory.Call<IInvoicesService, List<ListInvoices>>(x => x.FilterInvoices("P", company))).Single().total);
        var due = await factory.Call<IInvoicesService, ListFilterInvoices>(x => x.GetDetailInvoice(withheld));
        // The payment detail starts with the whole 406 still due.
        Assert.Equal((406.0, 406m), (due.total, due.payment_amount));
    }

    [Fact]
    public async Task The_invoice_and_its_support_are_PDFs_of_its_lines()
    {
        var s = await Order(factory, "F7001");
        var stamped = await Stamp(s);
        var pre = await Stamp(await Another(s), preview: true);

        // Both calls return a file name under Storage/Invoices: the invoice PDF is made for the
        // pre-invoice and the support PDF for the stamped one.
        var invoice = PrintTests.PdfText(Stored(await factory.Call<IInvoicesService, string>(x => x.CreateInvoiceDocument(pre.id_invoice))));
        var support = PrintTests.PdfText(Stored(await factory.Call<IInvoicesService, string>(x => x.CreateInvoiceSupport(stamped.id_invoice))));
        foreach (var expected in new[] { "LUCIA PEREZ GOMEZ", "QS QUIMICA" })
            Assert.Contains(expected, invoice);
        // The support shows the order's nim, the patient's name as stored and the exam name.
        foreach (var expected in new[] { "F7001", "Lucia Perez Gomez", "QUIMICA" })
            Assert.Contains(expected, support);
    }

    [Fact]
    public async Task Cancelling_checks_the_reason_code_and_the_services_answer()
    {
        var stamped = await Stamp(await Order(factory, "F8001"));
        // Only code "02" is seeded as a cancellation reason, and its id is what the cancelled row
        // must record.
        var code02 = await factory.Data(db => Task.FromResult(db.Row(new CfdiCancellations { code = "02" }).id_cfdi_cancellation));
        // Sends one cancellation for the stamped invoice, with uuid_from defaulting to its UUID
        // and no replacing UUID unless one is given.
        Task Cancel(string code, string? uuid = null, string uuid_to = "") => factory.Call<IInvoicesService>(x => x.CreateCancellationCfdi(
            [new CreateCancellationModel { id_invoice = stamped.id_invoice, cancellation_code = code, uuid_from = uuid ?? stamped.UUID, uuid_to = uuid_to }], stamped.id_user));

        Assert.Equal("Debes seleccionar al menos una factura para cancelar", (await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IInvoicesService>(x => x.CreateCancellationCfdi([], stamped.id_user)))).Message);
        // Code "01" needs the UUID of the new related invoice, which is left empty here.
        Assert.Equal("Ingresa el folio fiscal de la nueva factura relacionada", (await Assert.ThrowsAsync<KernelConflictException>(() => Cancel("01"))).Message);
        Assert.StartsWith("Para seleccionar el código 04", (await Assert.ThrowsAsync<KernelConflictException>(() => Cancel("04"))).Message);
        // A uuid_from that is not UUID-shaped is refused, and the message quotes the value.
        Assert.Equal("UUID no valido: F8001", (await Assert.ThrowsAsync<KernelConflictException>(() => Cancel("02", "F8001"))).Message);
        // None of the refused attempts changed the row: it is still stamped.
        Assert.Equal(1, (await factory.Data(db => db.Invoice.SingleAsync(x => x.id_invoice == stamped.id_invoice))).status_invoice);

        await Cancel("02");
        var cancelled = await factory.Data(db => db.Invoice.SingleAsync(x => x.id_invoice == stamped.id_invoice));
        // Status 2 marks it cancelled, with the cancelling user and the reason stored on it.
        Assert.Equal((2, stamped.id_user, code02), (cancelled.status_invoice, cancelled.id_user_cancellation, cancelled.id_cfdi_cancellation));
    }

    [Fact]
    public async Task A_credit_note_is_stored_net_of_tax_and_its_preview_stamps()
    {
        var seed = await Order(factory, "F9001");
        var stamped = await Stamp(seed);
        // Credit notes need their own series for document type "E", starting at folio 1.
        await factory.Data(db => Task.FromResult(db.Row(new InvoiceSettings { id_branch = seed.branch, serie = "NC", initial_folio = 1, TypeDocument = new TypeDocument { code = "E", name = "Egreso" } })));
        var note = Model(seed);
        note.type_document = "E";
        // A discount of 58 on the stamped invoice splits into 50 net plus 8 tax at 16 %, the
        // figures that every related row must hold.
        note.ListInvoicesEgreesses = [new() { uuid = stamped.UUID, discount = 58m, productCode = "84111506", unitCode = "E48", concept = "Descuento" }];
        // Created without preview, and its id is not kept on the model, so the next call makes a
        // second note.
        var created = (await factory.Call<IInvoicesService, DetailViewModel>(x => x.CreateOrUpdateInvoice(note))).id_invoice;
        // The second note is saved as a preview; its id on the model makes the following call
        // stamp that same row.
        note.id_invoice = (await factory.Call<IInvoicesService, DetailViewModel>(x => x.CreateOrUpdateInvoice(note, true))).id_invoice;
        await factory.Call<IInvoicesService, DetailViewModel>(x => x.CreateOrUpdateInvoice(note));

        Assert.Equal(1, (await factory.Data(db => db.Invoice.SingleAsync(x => x.id_invoice == note.id_invoice))).status_invoice);
        var related = await factory.Data(db => db.InvoiceReleated.Where(x => x.id_invoice == created || x.id_invoice == note.id_invoice).ToListAsync());
        // Both notes have related rows.
        Assert.Equal(new int?[] { created, note.id_invoice }, related.Select(x => (int?)x.id_invoice).Distinct().Order());
        Assert.Single(related, r => r.id_invoice == note.id_invoice); // saved again, the note keeps one row for its one line
        Assert.All(related, r => Assert.Equal((stamped.id_invoice, 58m, 50m, 8m), (r.id_invoice_relationship, r.total, r.subtotal, r.total_tax)));

        // A payment document saved again keeps one complement row for its one payment.
        await factory.Data(db => Task.FromResult(db.Row(new InvoiceSettings { id_branch = seed.branch, serie = "P", initial_folio = 1, TypeDocument = new TypeDocument { code = "P", name = "Pago" } })));
        var payment = Model(seed);
        payment.type_document = "P";
        payment.ListInvoicesPayments = [new() { id_invoice = stamped.id_invoice, id_pay_method = seed.pay, id_coin = seed.coin, code_pay_method = "01", code_coin = "MXN", name_type_method = "Efectivo", parciality_number = 1, previous_amount = 116, payment_amount = 116, uuid = stamped.UUID }];
        // The payment document is saved as a preview, then saved again with its id and still in
        // preview.
        payment.id_invoice = (await factory.Call<IInvoicesService, DetailViewModel>(x => x.CreateOrUpdateInvoice(payment, true))).id_invoice;
        await factory.Call<IInvoicesService, DetailViewModel>(x => x.CreateOrUpdateInvoice(payment, true));
        // SingleAsync fails if the second save added a second complement row.
        Assert.Equal(116m, (await factory.Data(db => db.InvoicePaymentComplement.SingleAsync(x => x.id_invoice == payment.id_invoice))).payment_amount);
    }

    [Fact]
    public async Task The_next_invoice_of_a_series_takes_the_next_folio_and_a_branch_without_series_is_refused()
    {
        var seed = await Order(factory, "F2001");
        await Stamp(seed);
        // A second stamp on the same series takes folio 101.
        Assert.Equal("101", (await Stamp(await Another(seed))).folio);
        // GenerateInvoiceAsync called with no folio takes the series' next one.
        var settings = await factory.Data(db => db.InvoiceSettings.Where(x => x.id_branch == seed.branch).Select(x => x.id_invoice_settings).SingleAsync());
        // Calls the generator directly with the settings id and series "A" instead of going
        // through CreateOrUpdateInvoice; the result is the new invoice id.
        var id = await factory.Call<IInvoicesService, int>(x => x.GenerateInvoiceAsync(Model(seed), false, "", "", 1, "", false, true, "", settings, null, "A"));
        Assert.Equal("102", (await factory.Data(db => db.Invoice.SingleAsync(x => x.id_invoice == id))).folio);

        // The same kind of seed, but without the default series row.
        var bare = await Order(factory, "F2002", series: false);
        var error = await Assert.ThrowsAsync<KernelConflictException>(() => Stamp(bare));
        Assert.StartsWith("Debes configurar la serie y folio", error.Message);
    }

    [Fact]
    public async Task Stamping_error_answer_is_refused_and_IsSendInvoice_false_travels_in_the_request()
    {
        // Binding to port 0 lets the system choose a free port; the probe is stopped so that the
        // HttpListener can take the same port right after.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        listener.Start();
        // Serves exactly one request in the background: it answers with retcode "0" and an error
        // text, and hands back the form field "invoice" parsed as JSON for the asserts.
        var request = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            var answer = "{\"result\": {\"retcode\": \"0\", \"error\": \"El RFC del receptor no existe\"}}"u8.ToArray();
            await context.Response.OutputStream.WriteAsync(answer);
            context.Response.Close();
            return JObject.Parse(HttpUtility.ParseQueryString(body)["invoice"]!);
        });
        // A separate factory keeps the changed stamping URL and IsSendInvoice setting out of the
        // fixture shared with the other tests; it is disposed when the test ends.
        await using var other = new KernelFactory();
        other.Settings["ServerInvoice:UrlInvoice"] = $"http://127.0.0.1:{port}/";
        other.Settings["ServerInvoice:IsSendInvoice"] = "false";
        // Seeded on the new factory's data, not on the fixture's.
        var seed = await Order(other, "F3001");

        // The service turns the error answer into a conflict whose message is the error text.
        var error = await Assert.ThrowsAsync<KernelConflictException>(() => other.Call<IInvoicesService, DetailViewModel>(s => s.CreateOrUpdateInvoice(Model(seed))));
        Assert.Equal("El RFC del receptor no existe", error.Message);
        // Awaiting the listener task after the call shows that the request was actually sent.
        var sent = await request;
        // enviarFactura carries the setting as a string, method names a new invoice, and the total
        // sent is 116.
        Assert.Equal(("false", "nueva_factura", 116.0), ((string)sent["enviarFactura"]!, (string)sent["method"]!, (double)sent["datos_factura"]!["Total"]!));
        // No invoice is saved when stamping is refused.
        Assert.False(await other.Data(db => db.Invoice.AnyAsync()));
    }
}
