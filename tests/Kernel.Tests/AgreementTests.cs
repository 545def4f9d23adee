/*
 * Integration tests for the agreement, exam-lookup and special-discount services, run against the
 * KernelFactory fixture that every test in the class shares. Each test seeds rows directly through
 * factory.Data, calls a service through factory.Call, and then checks either the returned view
 * models or the rows read back. NewAgreement builds a whole agreement with fixed amounts, so the
 * used totals, limits, balances and dues below can be asserted as exact numbers; AddTest and
 * Update supply test ranges and update models on top of it. Because the fixture is shared, each
 * test makes its own contracts and companies and filters what it reads by their ids.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.SpecialDiscounts;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using AgreementUpdate = Kernel.Domain.DTO.Configuration.Agreement.UpdateViewModel;
using Agreement = Kernel.Entities.Configuration.Agreement;

namespace Kernel.Tests;

/// <summary>Agreements with companies, their wallet and reports, the exam lookups, special discounts.</summary>
public class AgreementTests(KernelFactory factory) : IClassFixture<KernelFactory>
{
    /// <summary>
    /// Shorthands for factory.Call with the service type fixed, so a test passes only the lambda
    /// and receives the lambda's result.
    /// </summary>
    private Task<T> Agreement<T>(Func<IAgreementService, Task<T>> call) => factory.Call(call);
    private Task<T> Discounts<T>(Func<ISpecialDiscountService, Task<T>> call) => factory.Call(call);

    /// <summary>
    /// An agreement of a new company on a new line and branch ("CREDITO" is financing method 3, "SALDO" 2), valid for
    /// `days`, limit 1000, with a period holding purchases of 300 and 200 and a period movement of 100 (to: its end, null
    /// while open), and an exam priced 250 on the line.
    /// </summary>
    private Task<(Agreement a, Exam exam, Branch branch, AgreementPeriod period)> NewAgreement(string contract, int financing = 3, int days = 30, DateTime? to = null) => factory.Data(db =>
    {
        // The financing rows are seeded only on the first NewAgreement call in the fixture.
        // Inserting the explicit ids 2 and 3 a second time would clash on their keys.
        if (db.FinancingMethods.Find(3) == null)
        {
            // Explicit ids are used because agreements refer to financing methods by number: 3 by
            // default, 2 for the balance agreement in the expiry test.
            db.Row(new FinancingMethods { id_financing_methods = 2, name = "SALDO" });
            db.Row(new FinancingMethods { id_financing_methods = 3, name = "CREDITO" });
        }
        // The phone number comes back as the telephone of the pending payment, and the RFC and
        // business name, both built from the contract, are asserted as "RFCCONV-1" and "RAZON
        // CONV-1".
        var company = db.Row(new Company { name = "EMPRESA " + contract, code = contract, phone_number = "5550001" });
        db.Row(new CompanyBusinessName { id_company = company.id_company, is_default = true, rfc = "RFC" + contract, business_name = "RAZON " + contract });
        var line = db.Row(new CommercialLine { short_name = "LAB", long_name = "LINEA " + contract });
        var branch = db.Row(new Branch { name = "SUC " + contract, id_commercial_line = line.id_commercial_line });
        // The validity is now plus days, so days: -1 gives an already expired agreement. The
        // nested Seller fills id_seller, which Update reads with !.Value.
        var a = db.Row(new Agreement
        {
            contract_number = contract, id_company = company.id_company, id_commercial_line = line.id_commercial_line, id_financing_methods = financing,
            credit_limit = 1000, authorize_user = 1, status = true, validity = DateTime.Now.AddDays(days), cutoff_date = DateTime.Today, id_use_cfdi = 1,
            payment_name = "pagos", payment_email = "pagos@mail.example", observations = "obs", Seller = new Seller { name = "VENDEDOR" }
        });
        // The period begins 40 days back, so a `to` of 20 days ago (as in the payments test)
        // closes it in the past.
        var period = db.Row(new AgreementPeriod { id_agreement = a.id_agreement, from = DateTime.Today.AddDays(-40), to = to, payment_required = true });
        // Purchases are negative and not period transactions; the single positive 100 is the
        // period movement. For a credit agreement this yields used 400 (300 + 200 − 100). For the
        // balance agreement it yields used 500 against a limit of 100.
        foreach (var (amount, periodic) in new[] { (-300m, false), (-200m, false), (100m, true) })
            db.Row(new AgreementTransaction { id_agreement = a.id_agreement, id_agreement_period = period.id_agreement_period, amount = amount, is_period_transaction = periodic, created_at = DateTime.Now });
        var exam = db.Row(new Exam { code = "G" + contract, name = "GLUCOSA " + contract });
        // The price starts yesterday under the line's default rate, so it is the exam's current
        // price of 250 today.
        db.Row(new Price { id_exam = exam.id_exam, price = 250, from = DateTime.Today.AddDays(-1), Rate = new Rate { name = "GENERAL", id_commercial_line = line.id_commercial_line, default_rate = true } });
        return Task.FromResult((a, exam, branch, period));
    });

    /// <summary>The agreement's test for the exam with one range of 15 % (id_test names the exam too).</summary>
    private Task<AgreementTest> AddTest(Agreement a, Exam exam) => factory.Data(db =>
        Task.FromResult(db.Row(new AgreementTest { id_agreement = a.id_agreement, id_exam = exam.id_exam, id_test = exam.id_exam, AgreementTestRanges = new List<AgreementTestRange> { new() { min = 1, max = 10, percentage = 15 } } })));

    /// <summary>
    /// Copies the seeded agreement's ids into an update model, so the seeded agreement must have a
    /// company and a seller. The test and branch lists start empty for callers to fill, and
    /// payment_periodicity 30 is read back by GetInformationAgreementById.
    /// </summary>
    private static AgreementUpdate Update(Agreement a, int financing, decimal credit, string contract) => new()
    {
        id_agreement = a.id_agreement, id_company = a.id_company!.Value, id_pay_method = a.id_pay_method, id_commercial_line = a.id_commercial_line, id_use_cfdi = 1,
        id_seller = a.id_seller!.Value, id_financing_methods = financing, contract_number = contract, validity = a.validity, observations = "obs", payment_name = "pagos", sales_name = "ventas",
        payment_periodicity = 30, credit_limit = credit, listAgreementTest = new(), commercialBranchTreeView = new()
    };

    /// <summary>
    /// Walks one credit agreement through update, reads, the category limit, test pricing, status
    /// change, deletes, profiles and multi-period statements. The steps build on each other, so
    /// their order matters.
    /// </summary>
    [Fact]
    public async Task Agreements()
    {
        var (a, exam, branch, period) = await NewAgreement("CONV-1");
        var update = Update(a, 3, 5000, "CONV-1");
        // The open range 11+ at 15 % is listed before the range 1–10 at 12 %. The lookup further
        // down still returns 12 %.
        update.listAgreementTest.Add(new() { id_exam = exam.id_exam, listAgreementTestRanges = new() { new() { min = 11, max = null, percentage = 15 }, new() { min = 1, max = 10, percentage = 12 } } });
        // One line node with one branch child, both sent with state 1; both states come back as 1
        // in the read below.
        update.commercialBranchTreeView.Add(new() { id = a.id_commercial_line, children = new() { new() { id = branch.id_branch, state = 1 } } });
        // With financing method 3 the update raises the credit limit from 1000 to 5000.
        await factory.Call<IAgreementService>(s => s.Update(update));

        var info = await Agreement(s => s.GetInformationAgreementById(a.id_agreement));
        var line = info.commercialBranchTreeView.Single(l => l.id == a.id_commercial_line);
        // The credit limit of 5000 comes from the update, the RFC from the default business name,
        // and agreement_global is false.
        Assert.Equal((5000m, 30, "RFCCONV-1", 1, 1, false), (info.credit_limit!.Value, info.payment_periodicity!.Value, info.rfc_company, line.state, line.children.Single(b => b.id == branch.id_branch).state, info.agreement_global));
        // name_company is the business name "RAZON …", not the company name "EMPRESA …".
        Assert.Equal("RAZON CONV-1", (await Agreement(s => s.GetInformationAgreement(a.id_agreement))).name_company);

        // Category 2 on this credit agreement sets the limit to 8000, which replaces the 5000 from
        // the update.
        await factory.Call<IAgreementService>(s => s.UpdateCategoryLimitCreditAgreement(new() { id_company = a.id_company!.Value, id_agreement = a.id_agreement, category = 2, credit_limit = 8000, percentage_credit_limit = 50 }));
        var detail = Assert.Single((await Agreement(s => s.ListAgreementsFromCompany(a.id_company!.Value))).agreementViews);
        // used is 400: purchases of 300 + 200 less the 100 period movement. The limit is the
        // category's 8000, and a validity 30 days out raises no alert.
        Assert.Equal((400f, 8000f, false), (detail.used, detail.limit, detail.alertValidity));
        // One entry per seeded transaction: the two purchases show as "-" and the movement as
        // "Crédito".
        Assert.Equal(new[] { "-", "-", "Crédito" }, detail.listTransactions.Select(t => t.type).OrderBy(t => t));
        Assert.Equal(1, (await Agreement(s => s.ListClientsAgreements())).Single(c => c.id_company == a.id_company).cont_agreements);
        // Period 0 gives the same 400 / 8000 both with and without the statement flag.
        Assert.Equal((400f, 8000f), (await Agreement(s => s.UpdateFromPeriod(a.id_agreement, 0))) is var p ? (p.used, p.limit) : default);
        Assert.Equal((400f, 8000f), (await Agreement(s => s.UpdateFromPeriod(a.id_agreement, 0, true))) is var statement ? (statement.used, statement.limit) : default); // the client's statement
        Assert.Equal("CONV-1", (await Agreement(s => s.AgreementFind(a.id_agreement, false, 1, true))).contract_number);
        // With 0 as the third argument the agreement is still found, but its transaction list is
        // empty.
        Assert.Empty((await Agreement(s => s.AgreementFind(a.id_agreement, false, 0, true))).listTransactions); // no period taken: an empty statement
        await Assert.ThrowsAsync<KernelNotFoundException>(() => Agreement(s => s.GetInformationAgreementById(-1)));

        // The exam's test: for one exam its range 1-10 gives the company 12 % (the open range comes after); its cost of today
        // (not tomorrow's) stands as production price, with its profit of 10 % on that cost
        var found = await Agreement(s => s.GetInformationAgreementFromCompany(a.id_company!.Value, exam.id_exam, "Exam"));
        // 12 comes from the 1–10 range set in the update, and is_global is false for the company's
        // own agreement.
        Assert.Equal((a.id_agreement, 12f, false), (found.id_agreement, found.percentage, found.is_global));
        // Two cost rows straddle today: 120 from tomorrow and 100 from yesterday. Together with a
        // 10 % profit they fix the production figures asserted below.
        await factory.Data(db => Task.FromResult(new object[] { db.Row(new ExamProductionCost { id_exam = exam.id_exam, cost = 120, from = DateTime.Today.AddDays(1) }),
            db.Row(new ExamProductionCost { id_exam = exam.id_exam, cost = 100, from = DateTime.Today.AddDays(-1) }), db.Row(new ProfitTestPercentage { id_exam = exam.id_exam, percentage = 10 }) }));
        // An empty search with default pagination on the agreement's branch and line returns the
        // single test the update created.
        var test = Assert.Single((await Agreement(s => s.ListAgreementTest(a.id_agreement, "", new PaginationFilter(), branch.id_branch, a.id_commercial_line))).results);
        // The price of 250 is the line's default rate, and the production price of 100 is the cost
        // that applies today.
        Assert.Equal(("GLUCOSA CONV-1", 250m, 100m, 10m), (test.name, test.price, test.production_price, test.production_profit_price));
        // The range the lookup returned is the 12 % one stored for this test.
        Assert.Equal(test.listAgreementTestRanges.Single(r => r.percentage == 12).id_agreement_test_range, found.id_agreement_test_range);
        // A second exam in the first exam's section, priced at 180 from today under the same rate.
        var other = await factory.Data(db => Task.FromResult(db.Row(new Exam { code = "COL1", name = "COLESTEROL", id_section = exam.id_section })));
        await factory.Data(db => Task.FromResult(db.Row(new Price { id_exam = other.id_exam, price = 180, from = DateTime.Today, id_rate = db.Price.Single(x => x.id_exam == exam.id_exam).id_rate })));
        var priced = await Agreement(s => s.GetInformationExam(other.id_exam, branch.id_branch, a.id_commercial_line, a.id_company));
        // This exam has no ExamProductionCost row, and its production_price comes back equal to
        // its price of 180.
        Assert.Equal(("COL1", 180m, 180m), (priced.code, priced.price, priced.production_price));

        // Deactivates the agreement and records user 7 as the authorizer; both values are read
        // back below.
        await factory.Call<IAgreementService>(s => s.UpdateStatus(new() { id_agreement = a.id_agreement, status = false, id_user_authorize = 7 }));
        await factory.Call<IAgreementService>(s => s.DeleteTestRange(found.id_agreement_test_range));
        await factory.Call<IAgreementService>(s => s.DeleteTest(test.id_agreement_test));
        // All three values are read straight from the database after the calls: status false,
        // authorize_user 7, and no tests left for the agreement.
        Assert.Equal((false, 7, 0), await factory.Data(async db => (await db.Agreements.FindAsync(a.id_agreement)) is var x ? (x!.status, x.authorize_user, await db.AgreementTests.CountAsync(t => t.id_agreement == a.id_agreement)) : default));
        // A second delete of the same test finds nothing and throws not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IAgreementService>(s => s.DeleteTest(test.id_agreement_test)));

        // A profile of the exam: its line price, its exams' costs as production price plus its profit %; refused once in an agreement
        var profile = await factory.Data(db =>
        {
            // A profile holding the first exam, priced at 230 for this line and branch, with its
            // own 10 % profit.
            var p = db.Row(new Profile { code = "PC1", name = "PERFIL C1" });
            db.Row(new ProfileExam { id_profile = p.id_profile, id_exam = exam.id_exam });
            db.Row(new ProfilePrices { id_profile = p.id_profile, id_commercial_line = a.id_commercial_line, id_branch = branch.id_branch, price = 230 });
            db.Row(new ProfitTestPercentage { id_profile = p.id_profile, percentage = 10 });
            return Task.FromResult(p.id_profile);
        });
        // A local function, so the same lookup runs once before and once after the profile joins
        // the agreement.
        Task<ExamAgreementPriceViewModel> Profile() => Agreement(s => s.GetInformationProfile(profile, branch.id_branch, a.id_commercial_line, a.id_company));
        // The production price of 100 is the first exam's cost that applies today.
        Assert.Equal(("PC1", 230m, 100m, 10m), await Profile() is var pi ? (pi.code, pi.price, pi.production_price, pi.production_profit_price) : default);
        // Adds the profile to the agreement directly as a row, which makes the next lookup a
        // conflict.
        await factory.Data(db => Task.FromResult(db.Row(new AgreementTest { id_agreement = a.id_agreement, id_profile = profile })));
        Assert.Equal("El perfil PERFIL C1, ya existe en el convenio: CONV-1", (await Assert.ThrowsAsync<KernelConflictException>(Profile)).Message);

        // With three periods the client's statement takes the last as current and the one before as previous: 20 + 80
        await factory.Data(db => Task.FromResult(new[] { -80m, -20m }.Select(amount => db.Row(new AgreementTransaction { id_agreement = a.id_agreement, amount = amount, created_at = DateTime.Now,
            AgreementPeriod = new AgreementPeriod { id_agreement = a.id_agreement, from = DateTime.Today } })).ToList()));
        // The two new periods hold purchases of 80 and 20 only. The 400 of the original period is
        // no longer in the figure.
        Assert.Equal(100f, (await Agreement(s => s.UpdateFromPeriod(a.id_agreement, 0, true))).used);
    }

    /// <summary>
    /// Covers expiry, credit limits that may not change, the balance calculation and refused
    /// updates.
    /// </summary>
    [Fact]
    public async Task Expired_agreements_credit_limits_and_contracts_are_checked()
    {
        // days: -1 sets the validity to yesterday.
        var (expired, exam, branch, _) = await NewAgreement("CONV-EXP", days: -1);
        // The agreement's test carries the 15 % range, so the exam is part of an agreement for
        // this company.
        await AddTest(expired, exam);
        // An agreement past its validity gives no discount, and its company sees the alert
        Assert.Equal(0, (await Agreement(s => s.GetInformationAgreementFromCompany(expired.id_company!.Value, exam.id_exam, "Exam"))).id_agreement);
        Assert.True(Assert.Single((await Agreement(s => s.ListAgreementsFromCompany(expired.id_company!.Value))).agreementViews).alertValidity);
        // A test already in one of the company's agreements is refused
        await Assert.ThrowsAsync<KernelConflictException>(() => Agreement(s => s.GetInformationExam(exam.id_exam, branch.id_branch, expired.id_commercial_line, expired.id_company)));

        // The credit limit changes only for financing method 3 (Update) and for "CREDITO" (category); category 1 drops the percentage
        var (balance, _, _, _) = await NewAgreement("CONV-SALDO", financing: 2);
        // With financing method 2 the requested 9000 is ignored, and the limit stays at the seeded
        // 1000.
        await factory.Call<IAgreementService>(s => s.Update(Update(balance, 2, 9000, "CONV-SALDO")));
        // Category 1 asks for 7000 at 50 %, yet the limit stays 1000 and the percentage is cleared
        // to null.
        await factory.Call<IAgreementService>(s => s.UpdateCategoryLimitCreditAgreement(new() { id_company = balance.id_company!.Value, id_agreement = balance.id_agreement, category = 1, credit_limit = 7000, percentage_credit_limit = 50 }));
        Assert.Equal((1000m, (float?)null), await factory.Data(async db => (await db.Agreements.FindAsync(balance.id_agreement)) is var x ? (x!.credit_limit!.Value, x.percentage_credit_limit) : default));
        // The balance agreement counts its purchases against the sum of its period movements
        var detail = Assert.Single((await Agreement(s => s.ListAgreementsFromCompany(balance.id_company!.Value))).agreementViews);
        // used is 500 (300 + 200 in purchases), and the limit is 100, the only period movement.
        Assert.Equal((500f, 100f), (detail.used, detail.limit));
        // The client's statement shows the same 500 / 100.
        Assert.Equal((500f, 100f), await Agreement(s => s.UpdateFromPeriod(balance.id_agreement, 0, true)) is var st ? (st.used, st.limit) : default);

        // A contract number another agreement holds, an unknown agreement, another company's agreement
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IAgreementService>(s => s.Update(Update(balance, 2, 0, "CONV-EXP"))));
        // -1 matches no agreement, so even a contract number nobody holds fails.
        var unknown = Update(balance, 2, 0, "CONV-NEW");
        unknown.id_agreement = -1;
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IAgreementService>(s => s.Update(unknown)));
        // The agreement belongs to another company than the one named, and the call throws not
        // found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IAgreementService>(s => s.UpdateCategoryLimitCreditAgreement(new() { id_company = expired.id_company!.Value, id_agreement = balance.id_agreement })));
    }

    /// <summary>
    /// Covers pending payments, the agreement suspension they cause, the expired wallet and its
    /// charts, and monthly sales.
    /// </summary>
    [Fact]
    public async Task Payments_due_and_wallet()
    {
        // A credit agreement whose last period ended yesterday, after an earlier one
        var (a, _, _, first) = await NewAgreement("CONV-PAY", to: DateTime.Today.AddDays(-20));
        // The second period runs from 19 days ago to yesterday, right after the first, which ended
        // 20 days ago.
        var last = await factory.Data(db => Task.FromResult(db.Row(new AgreementPeriod { id_agreement = a.id_agreement, from = DateTime.Today.AddDays(-19), to = DateTime.Today.AddDays(-1), payment_required = true })));
        // A purchase of 1000 in the last period, which exactly fills the limit of 1000.
        await factory.Data(db => Task.FromResult(db.Row(new AgreementTransaction { id_agreement = a.id_agreement, id_agreement_period = last.id_agreement_period, amount = -1000, created_at = DateTime.Now })));
        // A payment of 150 on the first period, taken off that period's due below.
        await factory.Data(db => Task.FromResult(db.Row(new AgreementPaymentPeriod { id_agreement_period = first.id_agreement_period, amount = 150, AgreementPayments = new() { amount = 150 } })));
        // Ended five days ago; the update below makes it inactive before the job runs.
        await NewAgreement("CONV-PAY2", to: DateTime.Today.AddDays(-5));
        // The daily job reads the last period of every active agreement: only this one is due here, beside one still open and one with no period yet
        await factory.Data(db => db.Agreements.Where(x => x.id_agreement != a.id_agreement).ExecuteUpdateAsync(u => u.SetProperty(x => x.status, false)));
        await NewAgreement("CONV-OPEN");
        // one more ended yesterday, its period begun on today's day of the month: suspended, and taken back on its own day
        var monthly = (await NewAgreement("CONV-MONTH", to: DateTime.Today.AddDays(-1))).a;
        // Moves the period start back one year, which leaves the start on today's day of the
        // month.
        await factory.Data(db => db.AgreementPeriod.Where(x => x.id_agreement == monthly.id_agreement).ExecuteUpdateAsync(u => u.SetProperty(x => x.from, DateTime.Today.AddYears(-1))));
        // No line, branch or period, and only a company name.
        var bare = await factory.Data(db => Task.FromResult(db.Row(new Agreement { contract_number = "CONV-BARE", Company = new Company { name = "EMPRESA BARE" }, id_financing_methods = 3,
            credit_limit = 1000, status = true, validity = DateTime.Now.AddDays(30), id_use_cfdi = 1, Seller = new Seller { name = "VENDEDOR" } })));
        // With no period and no transactions, used is 0 and the limit is the stored 1000.
        Assert.Equal((0f, 1000f, 0), Assert.Single((await Agreement(s => s.ListAgreementsFromCompany(bare.id_company!.Value))).agreementViews) is var d ? (d.used, d.limit, d.listTransactions.Count) : default);

        // Only CONV-PAY is listed. The tax amount of -1160 is -1000 × 1.16.
        var pending = Assert.Single(await Agreement(s => s.ListAgreementsPendingPay()));
        Assert.Equal(("EMPRESA CONV-PAY", -1000m, -1160m, "5550001"), (pending.corporate_reason, pending.amount, pending.amount_with_tax, pending.telephone));
        // Read after the pending-pay call: CONV-PAY, active before it, is now inactive, while
        // CONV-MONTH is active.
        Assert.Equal((false, true), await factory.Data(async db => ((await db.Agreements.FindAsync(a.id_agreement))!.status, (await db.Agreements.FindAsync(monthly.id_agreement))!.status)));
        Assert.Contains((await Agreement(s => s.GetExpiredWallet())).Expired, w => w.idExpired == a.id_agreement);

        // Both closed periods are due: 400 less a payment of 150 on the first (20 days ago), 1000 on the last (yesterday)
        var due = (await Agreement(s => s.GetPagosPendientes())).Where(x => x.id_agreement == a.id_agreement).Select(x => x.amount).OrderBy(x => x);
        // The first period: −300 − 200 + 100 = −400, plus the 150 payment, gives −250. The last
        // period gives −1000. Sorted ascending, that is −1000, −250.
        Assert.Equal(new[] { -1000m, -250m }, due);
        var chart = await Agreement(s => s.GetChartExpiredWallet(a.id_agreement));
        // 1250 is 1000 + 250, the total of both dues, and the only data point of the first series.
        Assert.Equal((1250m, 1250m), (chart.totalGlobal, chart.Series[0].data.Single()));
        var pie = await Agreement(s => s.GetPieExpiredClient());
        // The pie labels are company names, and each value sits at the same index as its label.
        Assert.Equal(1250m, pie.Series[pie.Labels.IndexOf("EMPRESA CONV-PAY")]);
        var sales = await Agreement(s => s.GetMonthlySales());
        // Six month categories, and a global total that equals the sum of the first series.
        Assert.Equal((6, sales.Series[0].data.Sum()), (sales.Categories.Count, sales.salesGlobal));
        // Sales count purchases (50 more), not top-ups
        await factory.Data(db => Task.FromResult(new[] { (-50m, false), (2000m, true) }.Select(t => db.Row(new AgreementTransaction { id_agreement = a.id_agreement, id_agreement_period = last.id_agreement_period, amount = t.Item1, is_period_transaction = t.Item2, created_at = DateTime.Now })).ToList()));
        Assert.Equal(sales.salesGlobal + 50, (await Agreement(s => s.GetMonthlySales())).salesGlobal);
    }

    /// <summary>
    /// Status reports for one credit agreement that has a payment of 150 on its only period.
    /// </summary>
    [Fact]
    public async Task Status_reports()
    {
        var (a, _, _, period) = await NewAgreement("CONV-REP");
        await factory.Data(db => Task.FromResult(db.Row(new AgreementPaymentPeriod { id_agreement_period = period.id_agreement_period, amount = 150, AgreementPayments = new() { amount = 150 } })));

        // The "Vigente" series is 250: the 400 used less the 150 paid.
        Assert.Equal(250m, (await Agreement(s => s.ReportAgreementStatus(a.id_agreement))).Single(x => x.name == "Vigente").data.Single());
        var status = Assert.Single(await Agreement(s => s.GetReportAgreementStatus(a.id_company!.Value)));
        // The current total of 400 is used credit, the balance of 250 is what remains after paying
        // 150, and the payment method is the financing name "Crédito".
        Assert.Equal((250m, 400m, 150m, "Crédito"), (status.total_balance, status.current_total, status.balance_paid, status.payment_method));
        // The "Examen" series totals −400, the net of the three seeded rows (−300 − 200 + 100).
        Assert.Contains(status.series, x => x.type_transaction == "Examen" && x.total == -400);
        Assert.Equal(1, (await Agreement(s => s.GetAllAgreementsByCompany(a.id_company!.Value))).total);
        var chart = await Agreement(s => s.GetAllAgreementsCompany(a.id_company!.Value));
        // Each label is "Conv. " followed by the contract number, and its value is the 250
        // balance.
        Assert.Equal(("Conv. CONV-REP", 250m), (chart.labels.Single(), chart.series.Single()));
    }

    /// <summary>
    /// Exam-service lookups of a company's agreement for an exam, including the fallback to a
    /// global agreement and the effect of expiry.
    /// </summary>
    [Fact]
    public async Task Exam_lookups_find_the_agreement_of_a_test()
    {
        var (a, exam, _, _) = await NewAgreement("CONV-EX");
        // The agreement's test gives the exam one range of 15 %.
        await AddTest(a, exam);
        await factory.Data(db => Task.FromResult(db.Row(new ExamByAgreement { id_agreement = a.id_agreement, id_exam = exam.id_exam })));
        var company = a.id_company!.Value;
        // The two type arguments name the service and the result type, here ValidateAgreement.
        var found = await factory.Call<IExamService, ValidateAgreement>(s => s.GetAgreementFromCompany(company, exam.id_exam, "Exam"));
        // 15 is the percentage of the only range AddTest created.
        Assert.Equal((a.id_agreement, 15f), (found.id_agreement, found.percentage));
        Assert.True((await factory.Call<IExamService, ValidateAgreement>(s => s.GetExistAgreement(company, 0, exam.id_exam))).is_agreement);
        Assert.Equal((a.id_agreement, 15f), await factory.Call<IExamService, ValidateAgreement>(s => s.GetEpsConvenioHealthParams(company, 0, exam.id_exam)) is var e ? (e.id_agreement, e.percentage) : default);

        // A company whose own (non-global) agreement lacks the exam gets its global agreement's range with the lowest max
        var (own, _, _, _) = await NewAgreement("CONV-OWN");
        // This agreement has no test for the exam, so the lookup has to fall through to the
        // company's global agreement.
        await factory.Data(db => db.Agreements.Where(x => x.id_agreement == own.id_agreement).ExecuteUpdateAsync(u => u.SetProperty(x => x.is_global, false)));
        // A global agreement for the same company with two ranges for the exam: 11–50 at 5 % and
        // 1–10 at 8 %.
        var global = await factory.Data(db => Task.FromResult(db.Row(new Agreement { contract_number = "CONV-GLOBAL", id_company = own.id_company, is_global = true, authorize_user = 1, status = true, validity = DateTime.Now.AddDays(30),
            AgreementTests = new List<AgreementTest> { new() { id_exam = exam.id_exam, id_test = exam.id_exam, AgreementTestRanges = new List<AgreementTestRange> { new() { min = 11, max = 50, percentage = 5 }, new() { min = 1, max = 10, percentage = 8 } } } } })));
        // The id of the range with max 10, the one the lookups should pick.
        var lowest = global.AgreementTests!.Single().AgreementTestRanges!.Single(r => r.max == 10).id_agreement_test_ranges;
        var viaGlobal = await factory.Call<IExamService, ValidateAgreement>(s => s.GetAgreementFromCompany(own.id_company!.Value, exam.id_exam, "Exam"));
        // The range with the lowest max (10) wins, giving 8 % rather than the 5 % of the 11–50
        // range.
        Assert.Equal((global.id_agreement, true, lowest, 8f), (viaGlobal.id_agreement, viaGlobal.is_global, viaGlobal.id_agreement_test_range, viaGlobal.percentage));
        Assert.Equal((global.id_agreement, true, lowest), await Agreement(s => s.GetInformationAgreementFromCompany(own.id_company!.Value, exam.id_exam, "Exam")) is var g ? (g.id_agreement, g.is_global, g.id_agreement_test_range) : default);

        // Once expired, no lookup finds it; an exam outside every agreement is not found either
        await factory.Data(db => db.Agreements.Where(x => x.id_agreement == a.id_agreement).ExecuteUpdateAsync(u => u.SetProperty(x => x.validity, DateTime.Now.AddDays(-1))));
        // An id of 0 means no agreement was found, because the validity has moved to yesterday.
        Assert.Equal(0, (await factory.Call<IExamService, ValidateAgreement>(s => s.GetAgreementFromCompany(company, exam.id_exam, "Exam"))).id_agreement);
        Assert.Equal(0, (await factory.Call<IExamService, ValidateAgreement>(s => s.GetEpsConvenioHealthParams(company, 0, exam.id_exam))).id_agreement);
        // -1 matches no exam, and is_agreement is false.
        Assert.False((await factory.Call<IExamService, ValidateAgreement>(s => s.GetExistAgreement(company, 0, -1))).is_agreement);
    }

    /// <summary>
    /// The life of a special discount: create, list, update, authorize, validate, sign-in check and
    /// delete.
    /// </summary>
    [Fact]
    public async Task Special_discounts()
    {
        var (user, exam) = await factory.Data(db => Task.FromResult((db.Row(new User { name = "ANA", paternal_surname = "DIAZ", id_external = "1001" }), db.Row(new Exam { code = "SD1", name = "UREA" }))));
        // One included exam at 20 %; the code is generated by Create.
        var made = await Discounts(s => s.Create(new() { id_user = user.id_user, ExamProfileInclude = new() { new() { id_exam = exam.id_exam, percentage = 20 } } }));
        // The code is exactly eight uppercase letters or digits.
        Assert.Matches("^[A-Z0-9]{8}$", made.code);
        var listed = (await Discounts(s => s.List())).Single(x => x.id_special_discount == made.id_special_discount);
        // Before authorization the status is "not authorized", and the test name is the exam's
        // code followed by its name.
        Assert.Equal(("not authorized", "SD1 UREA", 20f), (listed.status, listed.ListTest.Single().name_test, listed.ListTest.Single().percentage!.Value));

        // Passing the existing id_special_discount_test updates that test in place, changing 20 %
        // to 30 %.
        await factory.Call<ISpecialDiscountService>(s => s.Update(new() { id_special_discount = made.id_special_discount, ExamProfileInclude = new() {
            new() { id_special_discount_test = listed.ListTest.Single().id_special_discount_test, id_exam = exam.id_exam, percentage = 30 } } }));
        await factory.Call<ISpecialDiscountService>(s => s.AuthorizedSpecialDiscount(made.id_special_discount, user.id_user));
        // The code is sent in lower case and still validates, so matching ignores case.
        var valid = await Discounts(s => s.ValidateCode(made.code.ToLower()));
        Assert.Equal((exam.id_exam, 30f), (valid.ExamProfileInclude.Single().id_exam!.Value, valid.ExamProfileInclude.Single().percentage!.Value));
        // The authorizer is the user passed to AuthorizedSpecialDiscount.
        Assert.Equal(("ANA", made.code), (await Discounts(s => s.GetInformationById(made.id_special_discount))) is var d ? (d.userAuthorized.name, d.code) : default);

        // The sign-in service (stand-in) accepts the employee's password and refuses another
        Assert.Equal(made.id_special_discount, await Discounts(s => s.GetInformation(new() { id_user = user.id_user, password = "htds-1001", id_special_discount = made.id_special_discount })));
        Assert.Equal(0, await Discounts(s => s.GetInformation(new() { id_user = user.id_user, password = "wrong", id_special_discount = made.id_special_discount })));
        await Assert.ThrowsAsync<KernelAuthenticationException>(() => Discounts(s => s.GetInformation(new() { id_user = -1, password = "htds-1001" })));

        await factory.Call<ISpecialDiscountService>(s => s.Delete(made.id_special_discount));
        // After the delete the lookup returns a model with id 0 instead of throwing.
        Assert.Equal(0, (await Discounts(s => s.GetInformationById(made.id_special_discount))).id_special_discount);
    }

    /// <summary>
    /// Codes that are unknown, not yet authorized or already used are refused, and order discounts
    /// depend on the configured host.
    /// </summary>
    [Fact]
    public async Task Special_discount_codes_unknown_unauthorized_used_and_for_orders()
    {
        var user = await factory.Data(db => Task.FromResult(db.Row(new User { name = "LUIS" })));
        await Assert.ThrowsAsync<KernelConflictException>(() => Discounts(s => s.ValidateCode("ZZZZ0000")));
        // A global 10 % discount with no listed exams.
        var made = await Discounts(s => s.Create(new() { id_user = user.id_user, percentage = 10, percentage_global = true, ExamProfileInclude = new() }));
        // A code that exists but is not authorized yet is refused.
        await Assert.ThrowsAsync<KernelConflictException>(() => Discounts(s => s.ValidateCode(made.code)));
        await factory.Call<ISpecialDiscountService>(s => s.AuthorizedSpecialDiscount(made.id_special_discount, user.id_user));
        // Setting used_at marks the code as spent, without going through the service.
        await factory.Data(db => db.SpecialDiscount.Where(x => x.id_special_discount == made.id_special_discount).ExecuteUpdateAsync(u => u.SetProperty(x => x.used_at, DateTime.Now)));
        Assert.Equal("El código ingresado ya se ha utilizado", (await Assert.ThrowsAsync<KernelConflictException>(() => Discounts(s => s.ValidateCode(made.code)))).Message);

        // A discount for a work order is made only on the host it was licensed to (Server:UrlHost)
        await Assert.ThrowsAsync<KernelConflictException>(() => Discounts(s => s.ApplySpecialDiscountWorkOrder(new() { percentage = 15 }, user.id_user)));
        var exam = await factory.Data(db => Task.FromResult(db.Row(new Exam { code = "SD2", name = "ACIDO URICO" })));
        // A derived factory with the setting overridden. Both it and the scope are disposed when
        // the test ends.
        using var host = factory.WithWebHostBuilder(b => b.UseSetting("Server:UrlHost", "https://lis-host.example"));
        // The service is resolved from a scope of the derived host, so it sees the overridden
        // setting.
        using var scope = host.Services.CreateScope();
        var order = await scope.ServiceProvider.GetRequiredService<ISpecialDiscountService>().ApplySpecialDiscountWorkOrder(new() { percentage = 15 }, user.id_user);
        // The exam created just before the call appears in the result with the requested 15 %.
        Assert.Equal(15f, order.ExamProfileInclude.Single(x => x.id_exam == exam.id_exam).percentage);
    }
}
