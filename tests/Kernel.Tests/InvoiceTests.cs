using System.Net;
using System.Net.Sockets;
using System.Web;
using HtmlAgilityPack;
using Kernel.Data;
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

public class InvoiceTests : IClassFixture<KernelFactory>
{
    private readonly KernelFactory factory;

    public InvoiceTests(KernelFactory factory)
    {
        this.factory = factory;
        factory.Settings["ConfigPrices:value"] = "16"; // a percentage: the invoice code divides it by 100
    }

    public record Seed(int branch, int line, int coin, int pay, int regime, int use, int user, int patient, int order, int woe, string nim, int unit, int cls);

    /// <summary>A branch with its series "A" from folio 100, the CFDI catalogs, and a patient's order with one exam of 116 (tax included).</summary>
    public static Task<Seed> Order(KernelFactory factory, string nim, bool series = true) => factory.Data(db =>
    {
        var line = db.Row(new CommercialLine { long_name = "Laboratorio Central", type_person = true });
        var branch = db.Row(new Branch { name = "Matriz", id_commercial_line = line.id_commercial_line });
        if (series)
            db.Row(new InvoiceSettings { id_branch = branch.id_branch, serie = "A", initial_folio = 100, is_default = true, TypeDocument = new TypeDocument { code = "I", name = "Ingreso" } });
        var coin = db.Row(new Coins { code = "MXN", name = "Peso", decimals = 2 });
        var pay = db.Row(new PayMethod { abbreviation = "01", name = "Efectivo" });
        var regime = db.Row(new TaxRegime { code = "605", name = "Sueldos" });
        var use = db.Row(new UseCfdi { code = "G03", description = "Gastos en general" });
        var patient = db.Row(new Patient { name = "Lucia", paternal_surname = "Perez", maternal_surname = "Gomez", email = "lucia@localhost", type_person = 1 });
        var order = db.Row(new WorkOrder { nim = nim, id_patient = patient.id_patient, id_branch = branch.id_branch, created_at = DateTime.Now });
        var unit = db.Row(new CfdiUnits { code = "E48", name = "Unidad de servicio" });
        var cls = db.Row(new ClasesProductServices { code = "85121800", name = "Laboratorios medicos" });
        var woe = db.Row(new WorkOrderExam { id_work_order = order.id_work_order, enable_tax = true, exam = new Exam { code = "QS", name = "QUIMICA" }, Price = new Price { price = 116, from = DateTime.Today } });
        return Task.FromResult(new Seed(branch.id_branch, line.id_commercial_line, coin.id_coin, pay.id_pay_method, regime.id_tax_regime, use.id_use_cfdi, order.id_user, patient.id_patient, order.id_work_order, woe.id_work_order_exam, nim, unit.id_unit, cls.id_class_product_service));
    });

    public static CreateViewModel Model(Seed s) => new()
    {
        id_branch = s.branch, id_patient = s.patient, id_commercial_line = s.line, id_tax_regime_issuing = s.regime, id_tax_regime_receptor = s.regime,
        id_use_cfdi = s.use, id_pay_form = s.pay, id_coin = s.coin, id_user = s.user, name_pay_method = "PUE", expedition_place = "64000",
        name_issuing = "Laboratorio Central", rfc_issuing = "LCE010101AAA", postal_code_issuing = "64000", name_receptor = "Lucia Perez Gomez",
        rfc_receptor = "PEGL900501AB1", postal_code_receptor = "64010", email_receptor = "lucia@localhost", payment_conditions = "", type_change_coin = 1,
        additional_comments = "", type_document = "I", type_invoice_company = "1",
        listInvoiceDetails = [new() { id_work_order = s.order, id_work_order_exam = s.woe, id_unit = s.unit, id_class_product_service = s.cls, product_code_service = "85121800", code_unit = "E48", name_unit = "Servicio", nim = s.nim, description = "QS QUIMICA", price = 100, price_tax = 16 }]
    };

    private Task<Invoices> Stamp(Seed s, bool preview = false) => factory.Data(async db =>
    {
        var id = (await factory.Call<IInvoicesService, DetailViewModel>(x => x.CreateOrUpdateInvoice(Model(s), preview))).id_invoice;
        return await db.Invoice.SingleAsync(x => x.id_invoice == id);
    });

    private static string Stored(string name) => Path.Combine("Storage", "Invoices", name);

    [Fact]
    public async Task Stamping_saves_the_invoice_with_its_folio_PDF_and_XML_and_marks_the_order_invoiced()
    {
        var first = await Stamp(await Order(factory, "F1001"));
        var seed = await Order(factory, "F1002");
        var second = await Stamp(seed);

        Assert.Equal((1, true, "A", "100", "LUCIA PEREZ GOMEZ"), (first.status_invoice, first.is_paid, first.serie, first.folio, first.name_receptor));
        Assert.Equal("100", second.folio); // each branch has its own series
        Assert.Contains("Factura A100", PrintTests.PdfText(Stored(first.name_pdf_invoice!)));
        Assert.Contains($"UUID=\"{first.UUID}\"", File.ReadAllText(Stored(first.name_xml_invoice!)));
        var order = await factory.Data(db => db.WorkOrder.Include(x => x.WorkOrderExams).SingleAsync(x => x.nim == "F1001"));
        Assert.True(order.is_invoiced && order.WorkOrderExams!.Single().is_invoiced);
        Assert.Equal(1, await factory.Data(db => db.InvoiceDetails.CountAsync(x => x.id_invoice == first.id_invoice)));
    }

    [Fact]
    public async Task The_next_invoice_of_a_series_takes_the_next_folio_and_a_branch_without_series_is_refused()
    {
        var seed = await Order(factory, "F2001");
        await Stamp(seed);
        var next = await factory.Data(db => Task.FromResult(db.Row(new WorkOrderExam { id_work_order = seed.order, id_exam = db.WorkOrderExam.Single(x => x.id_work_order_exam == seed.woe).id_exam })));
        Assert.Equal("101", (await Stamp(seed with { woe = next.id_work_order_exam })).folio);

        var bare = await Order(factory, "F2002", series: false);
        var error = await Assert.ThrowsAsync<KernelConflictException>(() => Stamp(bare));
        Assert.StartsWith("Debes configurar la serie y folio", error.Message);
    }

    [Fact]
    public async Task Stamping_error_answer_is_refused_and_IsSendInvoice_false_travels_in_the_request()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        listener.Start();
        var request = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            var answer = "{\"result\": {\"retcode\": \"0\", \"error\": \"El RFC del receptor no existe\"}}"u8.ToArray();
            await context.Response.OutputStream.WriteAsync(answer);
            context.Response.Close();
            return JObject.Parse(HttpUtility.ParseQueryString(body)["invoice"]!);
        });
        await using var other = new KernelFactory();
        other.Settings["ServerInvoice:UrlInvoice"] = $"http://127.0.0.1:{port}/";
        other.Settings["ServerInvoice:IsSendInvoice"] = "false";
        var seed = await Order(other, "F3001");

        var error = await Assert.ThrowsAsync<KernelConflictException>(() => other.Call<IInvoicesService, DetailViewModel>(s => s.CreateOrUpdateInvoice(Model(seed))));
        Assert.Equal("El RFC del receptor no existe", error.Message);
        Assert.Equal(("false", "nueva_factura", 116.0), ((string)(await request)["enviarFactura"]!, (string)request.Result["method"]!, (double)request.Result["datos_factura"]!["Total"]!));
        Assert.False(await other.Data(db => db.Invoice.AnyAsync()));
    }
}
