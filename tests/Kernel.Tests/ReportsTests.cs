/*
 * Integration tests that drive the report and partner services through a shared KernelFactory
 * host. Each test seeds its own rows with factory.Data, which returns ids for the later
 * assertions, and then runs a service method with factory.Call. The tests check chart series,
 * invoiced shares and sums, statement PDFs and their mail, the partner patient API and a lock that
 * makes two calls run one after the other. The fixture is shared across the class, so tests tell
 * their data apart with distinct codes, ids or random names rather than relying on an empty
 * database.
 */
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.Reports;
using Kernel.Domain.Interfaces;
using Kernel.Domain.DTO.Apis.DalvetixMedicalApi;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Services;
using Kernel.Entities.Configuration;
using MimeKit;
using Xunit;

namespace Kernel.Tests;

/// <summary>
/// IClassFixture gives every test in this class the same KernelFactory, so rows seeded by one test
/// remain visible to the others.
/// </summary>
public class ReportsTests(KernelFactory factory) : IClassFixture<KernelFactory>
{
    /// <summary>
    /// Converts a date to milliseconds since the Unix epoch, after moving it to UTC, to match the x
    /// values the chart nodes carry. For example, 2026-02-01 in a UTC+0 zone gives 1769904000000.
    /// </summary>
    private static long Js(DateTime date) => (long)(date.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;

    [Fact]
    public async Task Charts_plot_the_prices_and_rank_the_sales_in_the_range()
    {
        // Seeds two exams and one profile, with cost and price rows that start before, inside and
        // after the queried range, and with sales on one day in February.
        var (exam, other, profile, lab) = await factory.Data(db =>
        {
            var exam = db.Row(new Exam { code = "BH", abbreviation = "BIOM", name = "BIOMETRIA" });
            var other = db.Row(new Exam { code = "QS", abbreviation = "QUIM", name = "QUIMICA" });
            var profile = db.Row(new Profile { abbreviation = "CHK", name = "CHEQUEO" });
            db.Row(new ExamProductionCost { id_exam = exam.id_exam, cost = 50, from = new DateTime(2026, 2, 1), to = new DateTime(2026, 3, 1) });
            // This open cost starts in December 2025, before the range asked for below, and the
            // expected chart leaves it out.
            db.Row(new ExamProductionCost { id_exam = exam.id_exam, cost = 40, from = new DateTime(2025, 12, 1) });
            db.Row(new Price { id_exam = exam.id_exam, price = 120, from = new DateTime(2026, 2, 1) });
            db.Row(new ExamProductionCost { id_exam = exam.id_exam, cost = 60, from = new DateTime(2026, 8, 1) }); // open, starts after the range
            db.Row(new Price { id_exam = exam.id_exam, price = 130, from = new DateTime(2026, 8, 1) });
            db.Row(new ProfilePrices { id_profile = profile.id_profile, price = 300, created_at = new DateTime(2026, 2, 10) });
            var day = new DateTime(2026, 2, 15);
            // Sells the BH exam twice and the QS exam once as loose exams, giving the 2 and 1
            // counts expected below.
            foreach (var id in new[] { exam.id_exam, exam.id_exam, other.id_exam })
                db.Row(new WorkOrderExam { id_exam = id, created_at = day });
            var inProfile = db.Row(new WorkOrderProfile { id_profile = profile.id_profile, created_at = day });
            // This QS exam belongs to a work order profile, and the expected QS count stays at 1,
            // so exams sold inside a profile are not ranked.
            db.Row(new WorkOrderExam { id_exam = other.id_exam, id_work_order = inProfile.id_work_order, id_work_order_profile = inProfile.id_work_order_profile, created_at = day });
            // This profile sale falls a year before the February range, so only the sale on the
            // 15th is counted.
            db.Row(new WorkOrderProfile { id_profile = profile.id_profile, created_at = day.AddYears(-1) });
            // The 80 price starts inside February, and the 90 price starts in April on a test tied
            // to a separately created laboratory. The filters below separate the two.
            var lab = db.Row(new ExternalLaboratoryTestPrices { price = 80, from = new DateTime(2026, 2, 5), externalLaboratoryTests = new ExternalLaboratoryTests { id_exam = exam.id_exam } });
            db.Row(new ExternalLaboratoryTestPrices { price = 90, from = new DateTime(2026, 4, 5), externalLaboratoryTests = new ExternalLaboratoryTests { id_exam = exam.id_exam, ExternalLaboratories = new() } });
            return Task.FromResult((exam, other, profile, lab.externalLaboratoryTests!.id_external_laboratory));
        });

        var prices = await factory.Call<IReportsService, List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>>(s => s.GetExamPricesChart(exam.id_exam, "2026-01-01", "2026-06-30"));
        Assert.Equal(new[] { "Costo de Producción", "Precio de Venta" }, prices.Select(x => x.name));
        // Only the rows starting on 1 Feb fall inside January to June, so each series holds a
        // single node at that instant, with a cost of 50 and a price of 120.
        Assert.Equal((Js(new DateTime(2026, 2, 1)), 50.0, 120.0), (prices[0].data.Single().x, prices[0].data.Single().y, prices[1].data.Single().y));
        Assert.Equal(300.0, (await factory.Call<IReportsService, List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>>(s => s.GetProfilePricesChart(profile.id_profile, "2026-02-01", "2026-02-28"))).Single().data.Single().y);

        var popular = await factory.Call<IReportsService, ChartPopularExamsViewModel>(s => s.GetPopularExamns("2026-02-01", "2026-02-28"));
        // Categories take the form "[code] - abbreviation", with the most sold exam first.
        Assert.Equal(new[] { "[BH] - BIOM", "[QS] - QUIM" }, popular.Categories);
        Assert.Equal(new[] { 2, 1 }, popular.Series.Single().data);
        var profiles = await factory.Call<IReportsService, ChartPopularExamsViewModel>(s => s.GetPopularProfile("2026-02-01", "2026-02-28"));
        Assert.Equal(("[CHK] - CHEQUEO", 1), (profiles.Categories.Single(), profiles.Series.Single().data.Single()));

        // Returns the external laboratory price points sorted by value, so the assertions do not
        // depend on the order the service returns them in.
        async Task<double?[]> External(string from, string to, int id_lab) =>
            (await factory.Call<IReportsService, List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>>(s => s.GetPricesExternalTest(exam.id_exam, from, to, id_lab))).Single().data.Select(x => x.y).OrderBy(x => x).ToArray();
        // Empty dates and a laboratory id of 0 apply no filter, so both prices appear.
        Assert.Equal(new double?[] { 80.0, 90.0 }, await External("", "", 0));
        Assert.Equal(new double?[] { 80.0 }, await External("", "", lab));
        // The February range keeps the 80 price, which starts on 5 Feb, and drops the April one.
        Assert.Equal(new double?[] { 80.0 }, await External("2026-02-01", "2026-02-28", 0));
        // A laboratory id that no row uses gives an empty series rather than an error.
        Assert.Empty(await External("2026-02-01", "2026-02-28", lab + 1000));
    }

    /// <summary>
    /// Loose exams and profiles of the company's orders, invoiced vs not: canceled exams and the exams inside a
    /// profile don't count; the agreement keeps the orders with a transaction of it; the dates bound the order's day.
    /// </summary>
    [Fact]
    public async Task Invoiced_share_and_sums_of_a_companys_tests()
    {
        var (company, agreement, x, y, p) = await factory.Data(db =>
        {
            var company = db.Row(new Company { code = "FAC1", name = "Facturas" });
            var agreement = db.Row(new Agreement { id_company = company.id_company });
            var (x, y) = (db.Row(new Exam { code = "FX" }), db.Row(new Exam { code = "FY" }));
            var p = db.Row(new Profile { abbreviation = "FP" });
            WorkOrder Order(DateTime day) => db.Row(new WorkOrder { id_company = company.id_company, created_at = day });
            void Test(WorkOrder o, Exam e, decimal price, bool invoiced, bool canceled = false, int? wop = null) => db.Row(new WorkOrderExam
                { id_work_order = o.id_work_order, id_exam = e.id_exam, Price = new Price { price = price }, is_invoiced = invoiced, is_canceled = canceled, id_work_order_profile = wop });
            // Order o1 is the only one tied to the agreement, through the transaction on the next
            // line.
            var o1 = Order(new DateTime(2026, 5, 10));
            db.Row(new AgreementTransaction { id_agreement = agreement.id_agreement, id_work_order = o1.id_work_order });
            // Within o1, x at 100 is invoiced and y at 50 is not, and the canceled x at 70 is
            // excluded from every figure.
            Test(o1, x, 100, true); Test(o1, y, 50, false); Test(o1, x, 70, false, canceled: true);
            var inProfile = db.Row(new WorkOrderProfile { id_work_order = o1.id_work_order, id_profile = p.id_profile, ProfilePrice = new ProfilePrices { price = 300 } });
            // This y at 999 sits inside the profile, so only the profile's 300 counts toward o1,
            // as a non-invoiced item.
            Test(o1, y, 999, false, wop: inProfile.id_work_order_profile);
            // Made in 2025, so only the calls with no dates see its 999.
            Test(Order(new DateTime(2025, 5, 10)), x, 999, true);
            Test(Order(new DateTime(2026, 5, 12)), y, 30, true);
            return Task.FromResult((company.id_company, agreement.id_agreement, x.id_exam, y.id_exam, p.id_profile));
        });

        Task<ExamPercentageInvoiceViewModel> Share(int? id_agreement) => factory.Call<IReportsService, ExamPercentageInvoiceViewModel>(s => s.GetTestPercentageExamInvoice(company, id_agreement, "2026-05-01", "2026-05-31"));
        // In May without an agreement, the invoiced items are x 100 and y 30, and the others are y
        // 50 and the profile, so the split is 2 to 2, giving 50% and 50%.
        Assert.Equal(new[] { 50m, 50m }, (await Share(null)).series);
        var share = await Share(agreement);
        // Restricted to o1, one of three items is invoiced, which rounds to 33.33% and 66.67%.
        Assert.Equal(new[] { 33.33m, 66.67m }, share.series);
        Assert.Equal("Exámenes/Perfiles Facturados", share.labels[0]);

        async Task<decimal[]> Sums(int? id_agreement, string? from, string? to, int? id_exam = null, int? id_profile = null) =>
            (await factory.Call<IReportsService, ExamPercentageInvoiceViewModel>(s => s.GetTestSumPrice(company, id_agreement, from, to, id_exam, id_profile))).series.ToArray();
        // Series are ordered invoiced first and then not invoiced: 100, then 50 + 300 = 350.
        Assert.Equal(new[] { 100m, 350m }, await Sums(agreement, "2026-05-01", "2026-05-31"));
        // Null dates drop the bounds: 100 + 999 + 30 = 1129 invoiced.
        Assert.Equal(new[] { 1129m, 350m }, await Sums(null, null, null));
        // Empty strings act like null dates. For exam y, the invoiced sum is 30 and the
        // non-invoiced sum is 50, with the 999 inside the profile left out.
        Assert.Equal(new[] { 30m, 50m }, await Sums(null, "", "", id_exam: y));
        // Filtering by the profile leaves only its 300, which is not invoiced.
        Assert.Equal(new[] { 0m, 300m }, await Sums(null, null, null, id_profile: p));
    }

    /// <summary>
    /// Seeds a company with a default business name, an agreement with one January period, a charge
    /// of -350 and a payment of 125. The name needs at least four characters for the code slice.
    /// </summary>
    private Task<Company> CompanyWithAgreement(string name) => factory.Data(db =>
    {
        var company = db.Row(new Company { code = "EMP-" + name[..4], name = name });
        db.Row(new CompanyBusinessName { id_company = company.id_company, business_name = name, rfc = "EUN010101AAA", is_default = true, State = new State { name = "JALISCO" } });
        var agreement = db.Row(new Agreement { id_company = company.id_company, contract_number = "CT-9", credit_limit = 5000, FinancingMethods = new FinancingMethods { name = "CREDITO" } });
        var period = db.Row(new AgreementPeriod { id_agreement = agreement.id_agreement, from = new DateTime(2026, 1, 1), to = new DateTime(2026, 1, 31) });
        db.Row(new AgreementTransaction { id_agreement = agreement.id_agreement, id_agreement_period = period.id_agreement_period, amount = -350, created_at = new DateTime(2026, 1, 10) });
        db.Row(new AgreementPaymentPeriod { id_agreement_period = period.id_agreement_period, amount = 125, created_at = new DateTime(2026, 1, 20) });
        return Task.FromResult(company);
    });

    [Fact]
    public async Task Statement_pdf_is_written_and_mailed()
    {
        // A random suffix keeps the company name unique, so the text checks and the mailbox search
        // below match only this run.
        var name = "EMPRESA " + Guid.NewGuid().ToString("N")[..6].ToUpper();
        var company = await CompanyWithAgreement(name);
        // Finds the id pair of the single period created for this company's agreement.
        var (agreement, period) = await factory.Data(db => Task.FromResult(db.AgreementPeriod.Where(p => p.Agreement!.id_company == company.id_company).Select(p => new { p.id_agreement, p.id_agreement_period }).AsEnumerable().Select(p => (p.id_agreement!.Value, p.id_agreement_period)).Single()));

        // The service returns only a file name, which the test resolves under Storage/Temp.
        var file = await factory.Call<IReportsService, string>(s => s.DetailStaments(new GetInformationStamentTransactions { id_company = company.id_company, id_agreement = agreement, id_agreement_period = period, send_email = true }));
        var text = PrintTests.PdfText(Path.Combine("Storage", "Temp", file));
        foreach (var expected in new[] { name, "EUN010101AAA", "5000", "350", "125" })
            Assert.Contains(expected, text);

        // The mail is sent without being awaited: wait for it in the sink's mailbox.
        MimeMessage? mail = null;
        // Polls up to 50 times with a 200 ms pause after each miss, about ten seconds in all,
        // matching the mail by its subject and by a greeting that contains the unique name.
        for (int i = 0; i < 50 && mail == null; i++, await Task.Delay(200))
            mail = Directory.GetFiles(Path.Combine(KernelFactory.HostFolder, "..", "stubs", "mailbox", "new")).Select(f => MimeMessage.Load(f))
                .FirstOrDefault(m => m.Subject == "Solicitud de estado de cuenta" && m.HtmlBody.Contains("Bienvenido " + name));
        // The message must go to a single recipient and carry the generated statement as its only
        // attachment, under the same file name.
        Assert.Equal(("statements@mail.example", file), (mail!.To.Mailboxes.Single().Address, ((MimePart)mail.Attachments.Single()).FileName));
    }

    [Fact]
    public async Task Savepdf_lists_each_agreements_movements_and_payments()
    {
        var name = "EMPRESA " + Guid.NewGuid().ToString("N")[..6].ToUpper();
        var company = await CompanyWithAgreement(name);
        // The agreement detail is passed in whole instead of being read from the database. The
        // company id supplies the name that the PDF is expected to show.
        var detail = new AgreementDetail { contract_number = "CT-77", from = "01/01/2026", to = "31/01/2026", name_pay_method = "TRANSFERENCIA",
            listTransactions = new() { new() { type = "Examen", movement = "egreso", amount = -200, name_concept = "BIOMETRIA HEMATICA", date = "10/01/2026" },
                                       new() { type = "Abono", movement = "ingreso", amount = 150, name_concept = "ABONO CAJA", date = "11/01/2026" } },
            listPaymentPeriods = new() { new() { amount = 75, date = "20/01/2026", time = "10:00" } } };
        var file = await factory.Call<IReportsService, string>(s => s.Savepdf(new() { detail }, company.id_company));
        var text = PrintTests.PdfText(Path.Combine("Storage", "Temp", file));
        foreach (var expected in new[] { name, "CT-77", "BIOMETRIA HEMATICA", "200", "ABONO CAJA", "150", "75" })
            Assert.Contains(expected, text);
    }

    [Fact]
    public async Task Partner_api_lists_a_companys_patients_and_downloads_their_results()
    {
        // PrintTests.ReleasedOrder creates an order with NIM D4001. The order is then moved to a
        // new company with code DLX1, so the partner calls below can find it.
        var order = await PrintTests.ReleasedOrder(factory, "D4001");
        var company = await factory.Data(db =>
        {
            var company = db.Row(new Company { code = "DLX1", name = "Dalvetix Uno" });
            db.WorkOrder.Single(x => x.id_work_order == order.id_work_order).id_company = company.id_company;
            db.SaveChanges();
            return Task.FromResult(company);
        });

        var patients = await factory.Call<IDalvetixMedicalService, List<ListPatientTemp>>(s => s.List("DLX1"));
        Assert.Equal(("Lucia", order.id_patient), (patients.Single().name, patients.Single().id_patient));
        var orders = await factory.Call<IDalvetixMedicalService, List<ListFilterWorkOrderPatient>>(s => s.ListFilter(order.id_patient!.Value, "DLX1"));
        Assert.Equal(("D4001", "QUIMICA SANGUINEA", "Dalvetix Uno"), (orders.Single().nim, orders.Single().listExam.Single().name, orders.Single().company_name));
        // An unknown company code throws KernelNotFoundException in both List and ListFilter.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IDalvetixMedicalService, List<ListPatientTemp>>(s => s.List("NOPE")));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IDalvetixMedicalService, List<ListFilterWorkOrderPatient>>(s => s.ListFilter(order.id_patient!.Value, "NOPE")));

        // The password "PD4001" opens the results of order D4001, and the PDF text must include
        // the value 120.5.
        var file = await factory.Call<IDalvetixMedicalService, string>(s => s.DownloadLaboratoryPDF(new NimPasswordView { nim = "D4001", password = "PD4001" }));
        Assert.Contains("120.5", PrintTests.PdfText(Path.Combine("Storage", "Temp", file)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IDalvetixMedicalService, string>(s => s.DownloadLaboratoryPDF(new NimPasswordView { nim = "D4001", password = "wrong" })));
        // With type "NP", the same wrong password still returns a file name instead of throwing.
        Assert.NotNull(await factory.Call<IDalvetixMedicalService, string>(s => s.DownloadLaboratoryPDF(new NimPasswordView { nim = "D4001", password = "wrong", type = "NP" })));
    }

    [Fact]
    public async Task ProbarBloqueo_holds_the_lock_so_a_second_call_waits()
    {
        _ = factory.Services; // the host starts once, before the two calls
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // Runs two calls with ids 1 and 2 at once on separate threads.
        await Task.WhenAll(Enumerable.Range(1, 2).Select(id => Task.Run(() => factory.Call<TestService>(s => s.ProbarBloqueo(id)))));
        // A total of at least 19.5 seconds means the second call waited for the first to release
        // the lock instead of overlapping with it.
        Assert.True(watch.Elapsed.TotalSeconds >= 19.5, $"{watch.Elapsed}");
    }
}
