using System.Globalization;
using Kernel.Domain.DTO.Configuration.CashFlow;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Services;
using Kernel.Entities.Operation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Kernel.Tests;

/// <summary>Cash cuts, credit and cash flows over work orders paid in cash, by card and on credit.</summary>
[Collection("Work orders")]
public class CashTests : IClassFixture<KernelFactory>
{
    private readonly KernelFactory factory;

    public CashTests(KernelFactory factory) => this.factory = factory;

    /// <summary>
    /// Casts to the concrete WorkOrderService so the cut methods can be called, which throws
    /// InvalidCastException if IWorkOrderService ever resolves to another type.
    /// </summary>
    private Task<T> Cut<T>(Func<WorkOrderService, Task<T>> call) => factory.Call<IWorkOrderService, T>(s => call((WorkOrderService)s));

    /// <summary>
    /// Pins the es-MX culture so the expected text does not depend on the machine's culture, e.g.
    /// 500 becomes "$500.00".
    /// </summary>
    private static string Pesos(decimal amount) => amount.ToString("C2", CultureInfo.CreateSpecificCulture("es-MX"));

    [Fact]
    public async Task Cuts_and_credit_total_the_payments_made()
    {
        var o = await Orders.Seed(factory, "K");
        var paid = await o.Create((Orders.Cash, 300), (Orders.Card, 200));
        var onCredit = await o.Create((Orders.Credit, 500));
        string today = DateTime.Today.ToString("yyyy-MM-dd");

        var cut = await Cut(s => s.GetWorkOrderCut(o.User.id_user, o.Branch.id_branch));
        // Both orders count toward the cut, the paid one first and the credit one last.
        Assert.Equal((2, paid.id_work_order, onCredit.id_work_order), (cut.total_work_orders, cut.id_work_order_first, cut.id_work_order_last));
        // Sorting by method id gives cash, card, credit only while those ids rise in that order.
        Assert.Equal(new[] { (Orders.Cash, 300m), (Orders.Card, 200m), (Orders.Credit, 500m) }, cut.WorkOrderCash.OrderBy(x => x.id_pay_method).Select(x => (x.id_pay_method, x.amout)));

        // Cash 300 plus card 200 make 500, and the credit order adds nothing until it is paid.
        var byCurrency = Assert.Single((await Cut(s => s.GetCashCut(o.Branch.id_branch, today, today))).items);
        Assert.Equal(("MXN", "NACIONAL", Pesos(500)), (byCurrency.currency, byCurrency.nationality, byCurrency.total));
        var credit = await factory.Call<IWorkOrderService, WorkOrderCashCredit>(s => s.DetailCreditCash(o.Branch.id_branch, today, today));
        Assert.Equal(Pesos(500), Assert.Single(credit.credits).total);
        // 300 + 200 + 500 = 1000, formatted in the current culture rather than es-MX as Pesos is.
        Assert.Equal(string.Format("{0:C}", 1000m), credit.final_total);

        var pending = Assert.Single(await factory.Call<IWorkOrderService, List<ListPendingCredit>>(s => s.DetailCredit(o.Branch.id_branch)));
        Assert.Equal(500m, pending.amount_deposit);
        var creditPay = (await o.Order(onCredit.id_work_order)).WorkOrderPayments!.Single();
        // Settles the whole 500 in cash, which clears the pending credit and marks the order paid.
        await factory.Call<IWorkOrderService>(s => s.LiquidedWorkOrder(new LiquidedWorkOrderView
            { id_work_order_pay = creditPay.id_work_order_pay, id_method_pay = Orders.Cash, amount_liquided = 500, id_user = o.User.id_user, id_branch = o.Branch.id_branch }));
        Assert.Empty(await factory.Call<IWorkOrderService, List<ListPendingCredit>>(s => s.DetailCredit(o.Branch.id_branch)));
        Assert.True((await o.Order(onCredit.id_work_order)).paid);
        // The settled 500 now joins the 500 already cut, giving 1000.
        Assert.Equal(Pesos(1000), Assert.Single((await Cut(s => s.GetCashCut(o.Branch.id_branch, today, today))).items).total);
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IWorkOrderService>(s => s.LiquidedWorkOrder(new LiquidedWorkOrderView { id_work_order_pay = -1 })));
    }

    [Fact]
    public async Task Cash_flow_ticket_closing_and_global_cash()
    {
        var o = await Orders.Seed(factory, "F");
        var order = await o.Create((Orders.Cash, 500));
        // The captured 480 differs from the 500 due, and the listings below report each figure on
        // its own.
        var model = new Kernel.Domain.DTO.Configuration.CashFlow.CreateViewModel { id_branch = o.Branch.id_branch, id_work_order_first = order.id_work_order, id_work_order_last = order.id_work_order, amount = 500, capture_amount = 480, comments = "corte" };

        int id = await factory.Call<ICashFlowService, int>(s => s.Create(model, o.User.id_user));
        string ticket = await factory.Call<ICashFlowService, string>(s => s.PrintTicket(id));
        Assert.True(File.Exists(Path.Combine(KernelFactory.HostFolder, "Storage", "Temp", ticket + ".pdf")));
        var closing = new PrintCashClosingViewModel { name_branch = o.Branch.name, ListMovements = new(),
            WorkOrderDetailCash = new() { new WorkOrderDetailCash { nim = "N1", amount = 500, id_user = o.User.id_user, nameMethod = "EFECTIVO", cash = 500 } } };
        Assert.False(string.IsNullOrEmpty(await factory.Call<ICashFlowService, string>(s => s.PrintCashClosing(closing))));

        // Filtered by this cash flow's id, since other tests on the shared fixture may close cash
        // on the same day.
        var listed = Assert.Single(await factory.Call<IWorkOrderService, List<ListGlobal>>(s => s.ListGlobalCash(DateTime.Today.ToString("yyyy-MM-dd"), DateTime.Today.ToString("yyyy-MM-dd"))), x => x.id_cash_flow == id);
        Assert.Equal((500m, 480m, "EFECTIVO"), (listed.amount, listed.captureAmount, listed.pay_method));
        // The deposit reported is the captured 480, not the 500 due.
        Assert.Equal(480m, Assert.Single(await factory.Call<IWorkOrderService, List<ListHistoricGlobal>>(s => s.DetailCash(o.User.id_user, new GetListHistoric { type = "all" }))).amount_deposit);
        int global = await factory.Call<ICashFlowService, int>(s => s.CreateGlobal(new CreateViewModelGlobal { total_amount = 500, amount_deposit = 480, id_cash_flow = id }, o.User.id_user));
        Assert.Equal(id, (await factory.Data(db => db.GlobalCashFlow.FindAsync(global).AsTask()))!.id_cash_flow);
        var record = Assert.Single((await factory.Call<IWorkOrderService, ListGlobalSearch>(s => s.DetailCashFlowGlobal(o.User.id_user))).ListHistoricGlobal);
        Assert.Equal((480m, id), (record.amount_deposit, record.id_cash_flow));
        Assert.Contains(await factory.Call<IWorkOrderService, List<UsersViewModel>>(s => s.ListUser()), x => x.id_user == o.User.id_user);

        // No work order has int.MaxValue as its id, so the create has to fail.
        model.id_work_order_first = int.MaxValue;
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<ICashFlowService, int>(s => s.Create(model, o.User.id_user)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<ICashFlowService, string>(s => s.PrintTicket(-1)));

        // A closing of an earlier day (none today) still prints, over its own day
        await factory.Data(db => db.CashFlow.Where(x => x.id_cash_flow == id).ExecuteUpdateAsync(u => u.SetProperty(x => x.created_at, DateTime.Now.AddDays(-1))));
        string earlier = await factory.Call<ICashFlowService, string>(s => s.PrintTicket(id));
        Assert.True(File.Exists(Path.Combine(KernelFactory.HostFolder, "Storage", "Temp", earlier + ".pdf")));
    }

    [Fact]
    public async Task Currency_converts_at_the_rate_of_the_settings()
    {
        // Parsed with the invariant culture because the setting is written with a dot as the
        // decimal separator.
        decimal rate = decimal.Parse(factory.Services.GetRequiredService<IConfiguration>()["Currency:USD_MXN"]!, CultureInfo.InvariantCulture);
        var currency = KernelDomain.Instance.CurrencyService;

        // The converted amount comes back as text with two decimals in invariant format.
        Assert.Equal((10 * rate).ToString("0.00", CultureInfo.InvariantCulture), await currency.ConvertCurrency(10, "USD", "MXN"));
        // A source code of "XXX" returns the amount unchanged.
        Assert.Equal("10.00", await currency.ConvertCurrency(10, "XXX", "MXN"));
        // Converting EUR to MXN raises not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => currency.ConvertCurrency(10, "EUR", "MXN"));
    }
}
