using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderDay;
using Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Kernel.Tests;

/// <summary>
/// The rows a work order stands on (branch, patient, cashier, one imaging exam at its price, pay methods and statuses)
/// and the call that makes one through WorkOrderService.Create. Shared by the work order and cash tests.
/// </summary>
public class Orders
{
    public const int Cash = 1, Card = 2, Credit = 10;
    public Branch Branch = null!;
    public Patient Patient = null!;
    public User User = null!;
    public Exam Exam = null!;
    public Price Price = null!;
    private readonly KernelFactory factory;

    private Orders(KernelFactory factory) => this.factory = factory;

    public static async Task<Orders> Seed(KernelFactory factory, string code)
    {
        var o = new Orders(factory);
        await factory.Data(async db =>
        {
            if (!await db.PayMethod.AnyAsync())
            {
                db.PayMethod.AddRange(new PayMethod { id_pay_method = Cash, name = "EFECTIVO" }, new PayMethod { id_pay_method = Card, name = "TARJETA" },
                    new PayMethod { id_pay_method = Credit, name = "CREDITO" });
                foreach (int id in new[] { 1, 10, 14, 20 })
                    db.Status.Add(new Status { id_estatus = id, name = $"S{id}", nombre = $"S{id}" });
                db.Add(new IncomeType { id_income_type = 1, name = "NORMAL" });
            }
            var line = new CommercialLine { short_name = code, long_name = "LAB " + code, rfc = "XAXX010101000", theme_color = "blue" };
            o.Branch = new Branch { CommercialLine = line, State = new State { name = "SONORA" }, name = "MATRIZ " + code, code = code, number_phone = "1", email = "m@l", address = "a", colony = "c", status = "A" };
            o.Patient = new Patient { name = "ANA", paternal_surname = "LOPEZ", maternal_surname = code, birthday = new DateTime(1990, 5, 1), Gender = new Gender { name = "FEMENINO" } };
            o.User = new User { name = "CAJERO", paternal_surname = "UNO", maternal_surname = "DOS", username = "1001", id_external = "1001", id_dalvetix_users = 1 };
            var section = new Section { name = "RAYOS X " + code, abbreviation = "RX", enable_reception = true, is_imagenology = true };
            o.Exam = new Exam { Section = section, Specimen = new Specimen { name = "NA" }, SpecimenProvenance = new SpecimenProvenance { name = "NA" },
                code = "RX" + code, alias = "RX", name = "RADIOGRAFIA " + code, abbreviation = "RX" + code, individual_sale = true };
            o.Price = new Price { Exam = o.Exam, price = 500, from = DateTime.Today };
            db.AddRange(o.Branch, o.Patient, o.User, o.Price);
            return await db.SaveChangesAsync();
        });
        return o;
    }

    /// <summary>The order model: the exam once, paid as given.</summary>
    public CreateViewModel Model(params (int method, decimal amount)[] pays) => new()
    {
        id_patient = Patient.id_patient,
        id_branch = Branch.id_branch,
        id_income_type = 1,
        id_printer_point = 1,
        listExamProfile = new() { new ListExamProfile { id_exam = Exam.id_exam, id_price = Price.id_price, name = Exam.name, check_specimen = true, array_specimens = new() } },
        listPayMethods = pays.Select(p => new ListPayMethods { id_pay_method = p.method, amount = p.amount }).ToList(),
        listDoctors = new()
    };

    public Task<ResultViewModel> Create(params (int method, decimal amount)[] pays) => Create(Model(pays));

    public Task<ResultViewModel> Create(CreateViewModel model) => factory.Call<IWorkOrderService, ResultViewModel>(s => s.Create(model, User.id_user));

    public Task<WorkOrder> Order(int id) => factory.Data(db => db.WorkOrder.Include(x => x.WorkOrderExams).Include(x => x.WorkOrderPayments).FirstAsync(x => x.id_work_order == id));
}

/// <summary>Issue 13: work orders made through WorkOrderService.Create, then found, detailed, changed and cancelled.</summary>
public class WorkOrderTests : IClassFixture<KernelFactory>
{
    private readonly KernelFactory factory;

    public WorkOrderTests(KernelFactory factory) => this.factory = factory;

    [Fact]
    public async Task Numbers_are_consecutive_per_branch_and_day()
    {
        var o = await Orders.Seed(factory, "N");
        var day = new DateTime(2024, 1, 2, 9, 0, 0);
        string Next(DateTime date) => factory.Call<IWorkOrderDayService, string>(s => Task.FromResult(s.MakeNumberWorkOrder(o.Branch.id_branch, date))).Result;

        Assert.Equal(new[] { "0001", "0002", "0001" }, new[] { Next(day), Next(day.AddHours(5)), Next(day.AddDays(1)) });
    }

    [Fact]
    public async Task Create_stores_the_order_and_the_searches_find_it()
    {
        var o = await Orders.Seed(factory, "C");
        var first = await o.Create((Orders.Cash, 300), (Orders.Card, 200));
        var second = await o.Create((Orders.Cash, 500));

        var order = await o.Order(first.id_work_order);
        Assert.Equal($"C{DateTime.Now:yyMMdd}0001", order.nim);
        Assert.Equal(10, order.password!.Length);
        Assert.Equal(new[] { 300m, 200m }, order.WorkOrderPayments!.Select(x => x.amount));
        Assert.Equal(o.Exam.id_exam, Assert.Single(order.WorkOrderExams!).id_exam);
        Assert.Equal($"C{DateTime.Now:yyMMdd}0002", (await o.Order(second.id_work_order)).nim);

        var byNim = Assert.Single(await factory.Call<IWorkOrderService, List<ListFilterWorkOrder>>(s => s.SearchWorkOrderFromNim(order.nim)));
        Assert.Equal(o.Exam.name, Assert.Single(byNim.listExam).name);
        Assert.Equal(new[] { second.id_work_order, first.id_work_order },
            (await factory.Call<IWorkOrderService, List<ListFilterWorkOrder>>(s => s.SearchWorkOrderFromPatient(o.Patient.id_patient))).Select(x => x.id_work_order));
        Assert.Contains(await factory.Call<IWorkOrderService, List<WorkOrderViewModel>>(s => s.List()), x => x.id_work_order == first.id_work_order);
        var range = new DataFromRangeNim { date_range_nim = DateTime.Today, branch_range_nim = o.Branch.id_branch, init_range_nim = 1, end_range_nim = 2 };
        Assert.Equal(2, (await factory.Call<IWorkOrderService, List<ListFilterWorkOrder>>(s => s.GetWorkOrdersFromRangeNim(range))).Count);
        Assert.Equal(o.Exam.name, Assert.Single(await factory.Call<IWorkOrderService, List<ListTestWorkOrder>>(s => s.ListTestWorkOrder(first.id_work_order))).name_test);

        var detail = await factory.Call<IWorkOrderService, ViewDetailWorkOrder>(s => s.DetailWorkOrder(first.id_work_order));
        Assert.Equal((order.nim, 500m), (detail.nim, Assert.Single(detail.listExam).price));
        var edit = await factory.Call<IWorkOrderService, WorkOrderUpdateModel>(s => s.DetailWorkOrderById(first.id_work_order, 0));
        Assert.Equal(new[] { 300m, 200m }, edit.listPayMethods.Select(x => x.amount));
    }

    [Fact]
    public async Task Create_refuses_a_discount_over_the_limit_an_unknown_branch_and_a_short_payment()
    {
        var o = await Orders.Seed(factory, "R");
        var discount = await factory.Data(async db => { var d = new SpecialDiscount { id_user = o.User.id_user, code = "DESC" }; db.Add(d); await db.SaveChangesAsync(); return d; });

        var over = o.Model((Orders.Cash, 250));
        over.listExamProfile[0].id_special_discount = discount.id_special_discount;
        over.listExamProfile[0].discount = 50; // 250 of 500, over ConfigApp:limit_discount_special (50)
        await Assert.ThrowsAsync<KernelNotFoundException>(() => o.Create(over));

        var unknown = o.Model((Orders.Cash, 500));
        unknown.id_branch = -1;
        await Assert.ThrowsAsync<KernelConflictException>(() => o.Create(unknown));
        await Assert.ThrowsAsync<KernelConflictException>(() => o.Create((Orders.Cash, 100)));
        Assert.False(await factory.Data(db => db.WorkOrder.AnyAsync(x => x.id_branch == o.Branch.id_branch)));
    }

    [Fact]
    public async Task Cancel_needs_the_authorizer_and_a_cancelled_order_takes_no_change()
    {
        var o = await Orders.Seed(factory, "X");
        var order = await o.Create((Orders.Cash, 500));
        var cancel = new CancelWorkOrderView { id_work_order = order.id_work_order, id_user = o.User.id_user, user_autorize = "1001", password_autorize = "mal", total_devolution = 500, percentage_return = 100 };

        await Assert.ThrowsAsync<KernelAuthenticationException>(() => factory.Call<IWorkOrderService>(s => s.CancelWorkOrder(cancel)));
        cancel.password_autorize = "htds-1001";
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IWorkOrderService>(s => s.CancelWorkOrder(new CancelWorkOrderView { id_work_order = -1 })));
        await factory.Call<IWorkOrderService>(s => s.CancelWorkOrder(cancel));

        var cancelled = await o.Order(order.id_work_order);
        Assert.Equal(20, cancelled.id_estatus_order);
        Assert.All(cancelled.WorkOrderExams!, x => Assert.Equal((true, 20), (x.is_canceled, x.id_estatus_exam)));
        Assert.Equal(500m, await factory.Data(db => db.WorkOrderDevolution.Where(x => x.id_work_order == order.id_work_order).SumAsync(x => x.amount)));
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IWorkOrderService>(s => s.CancelWorkOrder(cancel)));
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IWorkOrderService, ResultViewModel>(s =>
            s.UpdateWorkOrder(new WorkOrderUpdateViewModel { id_work_order = order.id_work_order, id_user = o.User.id_user })));
        Assert.Empty(await factory.Call<IWorkOrderService, List<ListFilterWorkOrder>>(s => s.SearchWorkOrderFromNim("NO-SUCH-NIM")));
    }
}
