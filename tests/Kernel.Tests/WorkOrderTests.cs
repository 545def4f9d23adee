/*
 * These tests drive the work order service end to end through a KernelFactory fixture that is
 * shared by every test in the class. Each test first seeds its own branch, patient, cashier, X-ray
 * exam and price with Orders.Seed, under a code of its own, so that its nims, exam codes and
 * branch rows stay apart from those of the other tests. Orders are made with
 * WorkOrderService.Create. The tests then read rows back with factory.Data, or call other service
 * members with factory.Call and its WO and Svc wrappers. Profile adds a two-exam serum profile,
 * and WithProfile puts it into an order beside the X-ray.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderDay;
using Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using Kernel.Entities.Security;
using Kernel.Domain.Services;
using Kernel.Domain.Utilities;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Kernel.Tests;

/// <summary>
/// The rows a work order stands on (branch, patient, cashier, one imaging exam at its price, the card pay method)
/// and the call that makes one through WorkOrderService.Create. Shared by the work order and cash tests.
/// </summary>
public class Orders
{
    /// <summary>
    /// Pay method ids that the models send in listPayMethods. Seed inserts Card only when it is
    /// missing, and the others are expected to exist already.
    /// </summary>
    public const int Cash = 1, Card = 2, Credit = 10;
    /// <summary>
    /// These stay null until Seed runs. After SaveChangesAsync they carry their generated ids,
    /// which Model and the tests read.
    /// </summary>
    public Branch Branch = null!;
    public Patient Patient = null!;
    public User User = null!;
    public Exam Exam = null!;
    public Price Price = null!;
    /// <summary>
    /// Create and Order use this factory, so an Orders instance keeps working with the database it
    /// was seeded into.
    /// </summary>
    private readonly KernelFactory factory;

    /// <summary>
    /// The constructor is private, so every instance comes from Seed with its fields already
    /// filled.
    /// </summary>
    private Orders(KernelFactory factory) => this.factory = factory;

    /// <summary>
    /// The code becomes the branch code, the line's short name and part of the other names, and the
    /// nim starts with it. For example, code "C" gives nims "C" plus the yyMMdd date plus "0001",
    /// then "0002", and so on.
    /// </summary>
    public static async Task<Orders> Seed(KernelFactory factory, string code)
    {
        var o = new Orders(factory);
        // The whole graph is written in a single unit. Adding Branch, Patient, User and Price
        // reaches the commercial line, state, gender, exam, section, specimen and provenance
        // through their navigation properties, so one SaveChangesAsync inserts every row.
        await factory.Data(async db =>
        {
            // The lookup keeps later seeds in the same database from inserting the Card pay method
            // a second time.
            if (await db.PayMethod.FindAsync(Card) == null) // cash, credit, the statuses and income type 1 ship with the schema
                db.PayMethod.Add(new PayMethod { id_pay_method = Card, name = "TARJETA" });
            var line = new CommercialLine { short_name = code, long_name = "LAB " + code, rfc = "XAXX010101000", theme_color = "blue" };
            o.Branch = new Branch { CommercialLine = line, State = new State { name = "SONORA" }, name = "MATRIZ " + code, code = code, number_phone = "1", email = "m@l", address = "a", colony = "c", status = "A" };
            o.Patient = new Patient { name = "ANA", paternal_surname = "LOPEZ", maternal_surname = code, birthday = new DateTime(1990, 5, 1), Gender = new Gender { name = "FEMENINO" } };
            o.User = new User { name = "CAJERO", paternal_surname = "UNO", maternal_surname = "DOS", username = "1001", id_external = "1001", id_dalvetix_users = 1 };
            // The section is marked for reception and as imaging, and Exam is placed in it. Other
            // tests use its id as the section filter.
            var section = new Section { name = "RAYOS X " + code, abbreviation = "RX", enable_reception = true, is_imagenology = true };
            o.Exam = new Exam { Section = section, Specimen = new Specimen { name = "NA" }, SpecimenProvenance = new SpecimenProvenance { name = "NA" },
                code = "RX" + code, alias = "RX", name = "RADIOGRAFIA " + code, abbreviation = "RX" + code, individual_sale = true };
            // Every order of this exam alone totals 500. Payments must add up to that: 300 plus
            // 200 is accepted, while 100 alone is refused in the refusal test.
            o.Price = new Price { Exam = o.Exam, price = 500, from = DateTime.Today };
            // Exam is not added by itself because Price reaches it, and Patient's Gender and
            // Branch's State come in the same way.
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

    /// <summary>
    /// This builds the default one-exam model with the given payments and creates the order with
    /// it.
    /// </summary>
    public Task<ResultViewModel> Create(params (int method, decimal amount)[] pays) => Create(Model(pays));

    /// <summary>
    /// The order is created as the seeded cashier, whose id goes to the service as the creating
    /// user.
    /// </summary>
    public Task<ResultViewModel> Create(CreateViewModel model) => factory.Call<IWorkOrderService, ResultViewModel>(s => s.Create(model, User.id_user));

    /// <summary>
    /// Loads the order with its exams and payments. FirstAsync throws when no order has that id.
    /// </summary>
    public Task<WorkOrder> Order(int id) => factory.Data(db => db.WorkOrder.Include(x => x.WorkOrderExams).Include(x => x.WorkOrderPayments).FirstAsync(x => x.id_work_order == id));
}

/// <summary>Work orders made through WorkOrderService.Create, then found, detailed, changed and cancelled.</summary>
[Collection("Work orders")] // not beside CashTests: the sticker files of two orders made in one millisecond share a name
public class WorkOrderTests : IClassFixture<KernelFactory>
{
    /// <summary>
    /// The class fixture gives every test of this class the same factory, and so the same database
    /// and host folder.
    /// </summary>
    private readonly KernelFactory factory;

    public WorkOrderTests(KernelFactory factory) => this.factory = factory;

    /// <summary>
    /// Lets a call name only the lambda, because T is inferred from the service member.
    /// </summary>
    private Task<T> WO<T>(Func<IWorkOrderService, Task<T>> call) => factory.Call(call);

    /// <summary>
    /// The variant for members that return no value.
    /// </summary>
    private Task WO(Func<IWorkOrderService, Task> call) => factory.Call(call);

    /// <summary>A call of a WorkOrderService member the interface doesn't name.</summary>
    private Task<T> Svc<T>(Func<WorkOrderService, Task<T>> call) => factory.Call<IWorkOrderService, T>(s => call((WorkOrderService)s));

    /// <summary>
    /// Saves a single row in a unit of its own and returns it, with its generated key filled in,
    /// for use as a foreign key.
    /// </summary>
    private Task<T> Add<T>(T row) where T : class => factory.Data(async db => { db.Add(row); await db.SaveChangesAsync(); return row; });

    /// <summary>
    /// The yyyy-MM-dd form that the service's date-string parameters take. It is computed once,
    /// when the class is first used.
    /// </summary>
    private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

    /// <summary>
    /// The company starts blocked, with a turn of its own. The refusal test later sets
    /// consecutive_number on it by a direct update.
    /// </summary>
    private Task<Company> NewCompany(string code) => Add(new Company { code = code, name = "EMPRESA " + code, customer_since = DateTime.Today, is_block = 1, companyTurn = new CompanyTurn { code = code, name = "T" } });

    private async Task<ResultViewModel> ForCompany(Orders o, Company company, CreateViewModel? model = null)
    {
        // When no model is given, the order is the X-ray paid 500 in cash.
        model ??= o.Model((Orders.Cash, 500));
        // This sets the company on the model passed in, so the caller's model is changed too.
        model.id_company = company.id_company;
        return await o.Create(model);
    }

    /// <summary>A profile QB of two serum exams of a section of its own (returned), at 300 on the branch's line, its sample taken.</summary>
    private Task<(ListExamProfile item, int section)> Profile(Orders o) => factory.Data(db =>
    {
        // A specimen, a section and a profile are created, each coded with the branch code, so
        // that repeated calls for different branches don't clash.
        var serum = db.Row(new Specimen { name = "SUERO" });
        // The section is separate from the X-ray's, so section filters can tell the two exams of
        // an order apart.
        var section = db.Row(new Section { name = "QUIMICA " + o.Branch.code, abbreviation = "QC", enable_reception = true });
        // The code is QB plus the branch code. Only the test for branch U adds another profile
        // before this one.
        var profile = db.Row(new Profile { code = "QB" + o.Branch.code, name = "QUIMICA BASICA", abbreviation = "QB" });
        // Two exams, GLUCOSA and UREA, each with one active first-option method, both linked to
        // the profile.
        foreach (var name in new[] { "GLUCOSA", "UREA" })
        {
            var exam = db.Row(new Exam { id_section = section.id_section, id_specimen = serum.id_specimen, code = name + o.Branch.code, name = name, abbreviation = name });
            db.Row(new ExamMethod { id_exam = exam.id_exam, name = "M", code = "M", firstOption = true, is_active = true });
            db.Row(new ProfileExam { id_profile = profile.id_profile, id_exam = exam.id_exam });
        }
        // The profile is priced at 300 for this branch and its commercial line. The returned item
        // names this price row by its id_profile_price.
        var price = db.Row(new ProfilePrices { id_profile = profile.id_profile, id_commercial_line = o.Branch.id_commercial_line, id_branch = o.Branch.id_branch, price = 300 });
        // The item's serum specimen comes already checked, so the order's specimen checks start
        // out taken.
        return Task.FromResult((new ListExamProfile { id_profile = profile.id_profile, id_price = price.id_profile_price, name = profile.name,
            array_specimens = new() { new() { id_specimen = serum.id_specimen, check_specimen = true } } }, section.id_section));
    });

    /// <summary>The order model of the X-ray and the profile, paid in cash.</summary>
    private static CreateViewModel WithProfile(Orders o, ListExamProfile profile, decimal cash = 800)
    {
        // The default of 800 pays the X-ray's 500 plus the profile's 300 in full.
        var model = o.Model((Orders.Cash, cash));
        model.listExamProfile.Add(profile);
        return model;
    }

    /// <summary>An order's entry lists both its X-ray and its profile with the profile's two exams.</summary>
    private static void Both(Orders o, ListFilterWorkOrder entry) =>
        Assert.Equal((o.Exam.name, "QUIMICA BASICA", 2), (Assert.Single(entry.listExam).name, Assert.Single(entry.listProfile).name_profile, entry.listProfile[0].listExam.Count));

    [Fact]
    public async Task Numbers_are_consecutive_per_branch_and_day()
    {
        var o = await Orders.Seed(factory, "N");
        var day = new DateTime(2024, 1, 2, 9, 0, 0);
        // Asks for the next number straight from the day service with a fixed date and time, so no
        // order is created. The number depends only on the branch and the day passed in.
        string Next(DateTime date) => factory.Call<IWorkOrderDayService, string>(s => Task.FromResult(s.MakeNumberWorkOrder(o.Branch.id_branch, date))).Result;

        // The calls run left to right. Two calls on the same day get 0001 and then 0002, and the
        // next day starts again at 0001.
        Assert.Equal(new[] { "0001", "0002", "0001" }, new[] { Next(day), Next(day.AddHours(5)), Next(day.AddDays(1)) });
    }

    [Fact]
    public async Task Create_stores_the_order_and_the_searches_find_it()
    {
        var o = await Orders.Seed(factory, "C");
        // The printer stub appends to a log in the stubs folder beside the host folder. Alerts
        // counts the lines that read "1".
        var alerts = Path.Combine(KernelFactory.HostFolder, "..", "stubs", "printer-alerts.log");
        int Alerts() => File.Exists(alerts) ? File.ReadAllLines(alerts).Count(x => x == "1") : 0;
        // A baseline is taken because the log holds lines from earlier runs and earlier tests, so
        // only the growth is checked.
        int alertsBefore = Alerts();
        // Two payments, 300 in cash and 200 by card, make up the exam's price of 500.
        var first = await o.Create((Orders.Cash, 300), (Orders.Card, 200));
        // The second order holds the X-ray and the profile, paid 800.
        var second = await o.Create(WithProfile(o, (await Profile(o)).item));
        // The check is at least two rather than exactly two because only growth in a log other
        // tests also write to is measured.
        Assert.True(Alerts() - alertsBefore >= 2); // each order alerted its printer point through the printer API

        var order = await o.Order(first.id_work_order);
        // The first order of branch C today gets number 0001 after the branch code and the yyMMdd
        // date.
        Assert.Equal($"C{DateTime.Now:yyMMdd}0001", order.nim);
        Assert.Equal(10, order.password!.Length);
        // The payments are stored in the order given and at the amounts given.
        Assert.Equal(new[] { 300m, 200m }, order.WorkOrderPayments!.Select(x => x.amount));
        var woe = Assert.Single(order.WorkOrderExams!);
        Assert.Equal(o.Exam.id_exam, woe.id_exam);
        Assert.Equal(1, await factory.Data(db => db.PrintedStickerExams.CountAsync(x => x.id_work_order_exam == woe.id_work_order_exam && db.PrinterTasks.Any(t => t.id_printer_task == x.id_print_task && !t.is_document)))); // the sticker task printed it
        Assert.Equal($"C{DateTime.Now:yyMMdd}0002", (await o.Order(second.id_work_order)).nim);
        // Three stickers are expected for the second order: one for the X-ray and one for each of
        // the profile's two exams.
        Assert.Equal(3, await factory.Data(db => db.PrintedStickerExams.CountAsync(x => db.WorkOrderExam.Any(e => e.id_work_order_exam == x.id_work_order_exam && e.id_work_order == second.id_work_order)))); // the profile's exams too

        var byNim = Assert.Single(await factory.Call<IWorkOrderService, List<ListFilterWorkOrder>>(s => s.SearchWorkOrderFromNim(order.nim)));
        Assert.Equal(o.Exam.name, Assert.Single(byNim.listExam).name);
        // Searching by the second order's nim gives one entry holding both the X-ray and the
        // profile.
        Both(o, Assert.Single(await WO(s => s.SearchWorkOrderFromNim($"C{DateTime.Now:yyMMdd}0002"))));
        var byPatient = await factory.Call<IWorkOrderService, List<ListFilterWorkOrder>>(s => s.SearchWorkOrderFromPatient(o.Patient.id_patient));
        // Searching by patient lists the newest order first.
        Assert.Equal(new[] { second.id_work_order, first.id_work_order }, byPatient.Select(x => x.id_work_order));
        Both(o, byPatient[0]);
        Assert.Contains(await factory.Call<IWorkOrderService, List<WorkOrderViewModel>>(s => s.List()), x => x.id_work_order == first.id_work_order);
        // The range is made of order numbers, the nim's last four digits, for this branch and day.
        // From 1 to 2 covers both orders.
        var range = new DataFromRangeNim { date_range_nim = DateTime.Today, branch_range_nim = o.Branch.id_branch, init_range_nim = 1, end_range_nim = 2 };
        var inRange = await factory.Call<IWorkOrderService, List<ListFilterWorkOrder>>(s => s.GetWorkOrdersFromRangeNim(range));
        Assert.Equal(2, inRange.Count);
        Both(o, inRange.Single(x => x.id_work_order == second.id_work_order));
        range.end_range_nim = 1; // equal bounds: that one number
        // With both bounds at 1, only the first order is in the range.
        Assert.Equal(first.id_work_order, Assert.Single(await WO(s => s.GetWorkOrdersFromRangeNim(range))).id_work_order);
        // Exams all sent out to one branch give the order one entry, of that branch.
        var outside = await Orders.Seed(factory, "C9");
        // Every exam of the second order is sent from branch C to the new branch C9.
        await factory.Data(async db =>
        {
            foreach (var exam in await db.WorkOrderExam.Where(x => x.id_work_order == second.id_work_order).Select(x => x.id_exam).ToListAsync())
                db.Add(new ExamBranchesMaquila { id_branch_origin = o.Branch.id_branch, id_exam = exam, id_branch_destination = outside.Branch.id_branch });
            return await db.SaveChangesAsync();
        });
        // When all of an order's exams go to one branch, the entry's id_brach is that destination
        // branch rather than the branch the order was made at.
        Assert.Equal(outside.Branch.id_branch, Assert.Single(await WO(s => s.SearchWorkOrderFromNim($"C{DateTime.Now:yyMMdd}0002"))).id_brach);
        // The range lookup is narrowed to order 2 and shows the same destination branch.
        range.init_range_nim = range.end_range_nim = 2;
        Assert.Equal(outside.Branch.id_branch, Assert.Single(await WO(s => s.GetWorkOrdersFromRangeNim(range))).id_brach);
        // The first order's test list holds the X-ray alone, under its exam name.
        Assert.Equal(o.Exam.name, Assert.Single(await factory.Call<IWorkOrderService, List<ListTestWorkOrder>>(s => s.ListTestWorkOrder(first.id_work_order))).name_test);

        var detail = await factory.Call<IWorkOrderService, ViewDetailWorkOrder>(s => s.DetailWorkOrder(first.id_work_order));
        // The detail carries the nim and the exam at its catalog price of 500.
        Assert.Equal((order.nim, 500m), (detail.nim, Assert.Single(detail.listExam).price));
        // The edit view returns the payments split as they were made.
        var edit = await factory.Call<IWorkOrderService, WorkOrderUpdateModel>(s => s.DetailWorkOrderById(first.id_work_order, 0));
        Assert.Equal(new[] { 300m, 200m }, edit.listPayMethods.Select(x => x.amount));
    }

    [Fact]
    public async Task Micro_order_from_a_sampled_quote()
    {
        var o = await Orders.Seed(factory, "M");
        // Several saves are needed because later rows take the generated ids of earlier ones: the
        // quote, the sampling and the determination.
        var quoter = await factory.Data(async db =>
        {
            var method = new AppCodeMethod { AppCode = new AppCode { code = "A", convertion_factor = "1", InfoAnalyte = new InfoAnalyte { name = "I", code = "I", app_code = "I" } }, Method = new Method { name = "M", code = "M" } };
            // The exam gets an active first-option method with its own app code and method, so the
            // micro order has a method to use.
            db.Add(new ExamMethod { id_exam = o.Exam.id_exam, name = "M", code = "M", firstOption = true, is_active = true, AppCodeMethod = method });
            var q = new Quoter { id_branch = o.Branch.id_branch, id_patient = o.Patient.id_patient, id_user = o.User.id_user, observations = "AGUA" };
            // The sample's id is both its type (QuoterDeterDetails) and its quote sample (DetailSample).
            db.AddRange(q, new TypeSamples { id_mic_type_sample = 900, name = "AGUA" });
            await db.SaveChangesAsync();
            // The quote's sample row is given the fixed id 900, the same as its type, and the
            // determination details and DetailSample point to that id.
            db.Add(new QuoterTypeSamples { id_quoter_type_samples = 900, id_mic_type_sample = 900, folio = "F1", id_quoter = q.id_quoter });
            var sampling = new Kernel.Entities.Configuration.Micro.Sampling { id_quoter = q.id_quoter, date_sampling = DateTime.Now, id_user_sampler = o.User.id_user, name_client = "CLIENTE" };
            db.Add(sampling);
            await db.SaveChangesAsync();
            var determination = new QuoterDeterminations { id_exam = o.Exam.id_exam, id_price = o.Price.id_price, price = 500, price_discount = 500 };
            // The sample is marked as collected, which the comment above pairs with the
            // determination through id 900.
            db.AddRange(determination, new DetailSample { id_quoter_type_sample = 900, id_mic_sampling = sampling.id_mic_sampling, not_collected = false, date_collected = DateTime.Now });
            await db.SaveChangesAsync();
            db.Add(new QuoterDeterDetails { id_quoter = q.id_quoter, id_quoter_determination = determination.id_quoter_determination, id_quoter_type_samples = 900 });
            await db.SaveChangesAsync();
            return q;
        });

        var micro = new CreateMicroModel { id_quoter = quoter.id_quoter, id_branch = o.Branch.id_branch, listPayMethods = new() { new ListPayMethods { id_pay_method = Orders.Cash, amount = 500 } } };
        // The service returns the text "OK" when it makes a micro order from the quote.
        Assert.Equal("OK", await WO(s => s.CreteMicro(micro, o.User.id_user)));
        // SingleAsync by branch works here because branch M has no other order, so exactly one
        // must have been created.
        var order = await factory.Data(db => db.WorkOrder.Include(x => x.WorkOrderExams).Include(x => x.WorkOrderPayments).SingleAsync(x => x.id_branch == o.Branch.id_branch));
        // The order is marked micro, takes the quote's observations, and carries the quoted exam
        // and its 500 payment.
        Assert.Equal((true, "AGUA", o.Exam.id_exam, 500m), (order.is_micro, order.observations, order.WorkOrderExams!.Single().id_exam, order.WorkOrderPayments!.Single().amount));
        // Using the quote stamps used_at on it.
        Assert.NotNull((await factory.Data(db => db.Quoter.FindAsync(quoter.id_quoter).AsTask()))!.used_at);
        // A quote id that doesn't exist is reported as not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => WO(s => s.CreteMicro(new CreateMicroModel { id_quoter = -1 }, o.User.id_user)));
    }

    [Fact]
    public async Task Create_refuses_a_discount_over_the_limit_an_unknown_branch_and_a_short_payment()
    {
        var o = await Orders.Seed(factory, "R");
        // A special discount owned by the cashier, with code DESC. Its id goes onto the item
        // below.
        var discount = await factory.Data(async db => { var d = new SpecialDiscount { id_user = o.User.id_user, code = "DESC" }; db.Add(d); await db.SaveChangesAsync(); return d; });

        var over = o.Model((Orders.Cash, 250));
        over.listExamProfile[0].id_special_discount = discount.id_special_discount;
        over.listExamProfile[0].discount = 50; // 250 of 500, over ConfigApp:limit_discount_special (50)
        // A special discount above the limit is refused with a not-found exception, not a
        // conflict.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => o.Create(over));

        var unknown = o.Model((Orders.Cash, 500));
        unknown.id_branch = -1;
        // An unknown branch is refused with a conflict.
        await Assert.ThrowsAsync<KernelConflictException>(() => o.Create(unknown));
        // A payment of 100 on a 500 order is refused with a conflict.
        await Assert.ThrowsAsync<KernelConflictException>(() => o.Create((Orders.Cash, 100)));
        // None of the refused models left an order behind for branch R.
        Assert.False(await factory.Data(db => db.WorkOrder.AnyAsync(x => x.id_branch == o.Branch.id_branch)));

        // An admission of a company with consecutive numbers that fails inside the numbered section (an unknown income
        // type) leaves the section free for the next one
        var numbered = o.Model((Orders.Cash, 500));
        // A new company whose orders take consecutive numbers.
        numbered.id_company = (await NewCompany("RC")).id_company;
        // ExecuteUpdateAsync writes the flag straight to the database, bypassing any tracked copy
        // of the company.
        await factory.Data(db => db.Company.Where(x => x.id_company == numbered.id_company).ExecuteUpdateAsync(u => u.SetProperty(x => x.consecutive_number, true)));
        // An income type that doesn't exist makes the insert fail inside the numbered section,
        // which surfaces as a DbUpdateException.
        numbered.id_income_type = -1;
        await Assert.ThrowsAsync<DbUpdateException>(() => o.Create(numbered));
        Assert.True(await Task.Factory.StartNew(() => // on a thread of its own, which can't hold the section already
        {
            // WaitOne(0) tries the mutex without waiting. A Mutex is owned by a thread and can be
            // taken again by its owner, so the test needs a thread of its own.
            var free = WorkOrderService.blocked_list.WaitOne(0);
            // The mutex is released right away when it was free, so later orders can take the
            // section.
            if (free) WorkOrderService.blocked_list.ReleaseMutex();
            return free;
        }, TaskCreationOptions.LongRunning));
    }

    [Fact]
    public async Task Cancel_needs_the_authorizer_and_a_cancelled_order_takes_no_change()
    {
        var o = await Orders.Seed(factory, "X");
        var order = await o.Create((Orders.Cash, 500));
        // The cancellation asks for the whole 500 back, at a 100 percent return, with a wrong
        // authorizer password.
        var cancel = new CancelWorkOrderView { id_work_order = order.id_work_order, id_user = o.User.id_user, user_autorize = "1001", password_autorize = "mal", total_devolution = 500, percentage_return = 100 };

        // A wrong authorizer password is refused with an authentication exception.
        await Assert.ThrowsAsync<KernelAuthenticationException>(() => factory.Call<IWorkOrderService>(s => s.CancelWorkOrder(cancel)));
        // A password the service accepts for user 1001. The same pair is used again by
        // GetInformationWorkOrder.
        cancel.password_autorize = "htds-1001";
        // An order id that doesn't exist is refused before any authorization, as not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IWorkOrderService>(s => s.CancelWorkOrder(new CancelWorkOrderView { id_work_order = -1 })));
        await factory.Call<IWorkOrderService>(s => s.CancelWorkOrder(cancel));

        var cancelled = await o.Order(order.id_work_order);
        // Cancelling sets the order's status, and each exam's status, to 20, and marks every exam
        // as cancelled.
        Assert.Equal(20, cancelled.id_estatus_order);
        Assert.All(cancelled.WorkOrderExams!, x => Assert.Equal((true, 20), (x.is_canceled, x.id_estatus_exam)));
        // The devolution rows for the order add up to the 500 that was returned.
        Assert.Equal(500m, await factory.Data(db => db.WorkOrderDevolution.Where(x => x.id_work_order == order.id_work_order).SumAsync(x => x.amount)));
        // Cancelling again is refused with a conflict, and so is any later update of the cancelled
        // order.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IWorkOrderService>(s => s.CancelWorkOrder(cancel)));
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IWorkOrderService, ResultViewModel>(s =>
            s.UpdateWorkOrder(new WorkOrderUpdateViewModel { id_work_order = order.id_work_order, id_user = o.User.id_user })));
        // An unknown nim gives an empty list rather than an exception.
        Assert.Empty(await factory.Call<IWorkOrderService, List<ListFilterWorkOrder>>(s => s.SearchWorkOrderFromNim("NO-SUCH-NIM")));
    }

    [Fact]
    public async Task Finders_filter_by_dates_sections_status_company_and_pending()
    {
        var o = await Orders.Seed(factory, "L");
        var company = await NewCompany("L");
        var (profile, chemistry) = await Profile(o);
        // mine is a plain X-ray order. theirs is a company order with the X-ray and the profile.
        int mine = (await o.Create((Orders.Cash, 500))).id_work_order, theirs = (await ForCompany(o, company, WithProfile(o, profile))).id_work_order;
        // Both sections are filtered on: the X-ray's section and the profile's chemistry section.
        var sections = new List<ListSectionsWorkSheetDay> { new() { id_section = o.Exam.id_section }, new() { id_section = chemistry } };
        // Every exam of the company order is marked as forwarded.
        await factory.Data(db => db.WorkOrderExam.Where(x => x.id_work_order == theirs).ExecuteUpdateAsync(x => x.SetProperty(e => e.check_forwarded, true)));

        var filtered = await WO(s => s.ListFilter(Today, Today, o.Branch.id_branch, sections, 0));
        // The filtered list holds both orders, the newest first.
        Assert.Equal(new[] { theirs, mine }, filtered.Select(x => x.id_work_order));
        Both(o, filtered[0]);
        Assert.All(filtered[0].listProfile[0].listExam, x => Assert.True(x.check_forwarded)); // each exam of the profile with its own flags
        // A value of 9 as the last argument is refused with a conflict.
        await Assert.ThrowsAsync<KernelConflictException>(() => WO(s => s.ListFilter(Today, Today, o.Branch.id_branch, sections, 9)));
        // The pending list for today holds both orders, and the company order again lists both its
        // X-ray and its profile.
        var pendingToday = await WO(s => s.ListPending(Today, Today, o.Branch.id_branch, 1, sections, true));
        Assert.Equal(2, pendingToday.Count);
        Both(o, pendingToday.Single(x => x.id_work_order == theirs));
        // Listing by company returns only the order made for that company.
        Assert.Equal(theirs, Assert.Single(await WO(s => s.ListWorkOrdersByCompany(company.id_company))).id_work_order);
        Assert.NotNull(Assert.Single(await WO(s => s.ListDetailTests(mine))).id_work_order_exam);
        Assert.Equal(o.Exam.name, Assert.Single(Assert.Single(await WO(s => s.GetExambyWorkOrder(mine))).listExam).name);
        // The orders are filled in the order they are given, so filled[0] is theirs and filled[1]
        // is mine.
        var filled = await Svc(s => s.CreateListWorkOrder(new() { new ListFilterWorkOrder { id_work_order = theirs, send_results_pacient = true }, new ListFilterWorkOrder { id_work_order = mine, send_results_pacient = true } }));
        // The company order spans two sections, the X-ray and the chemistry; the plain order spans
        // one.
        Assert.Equal((o.Exam.name, 2, 1), (Assert.Single(filled[1].listExam).name, filled[0].listSections.Count, filled[1].listSections.Count)); // each order its own sections

        // Pending: an order of an earlier day that took status 10 today.
        await factory.Data(async db =>
        {
            (await db.WorkOrder.FindAsync(mine))!.created_at = DateTime.Today.AddDays(-1);
            // The log row records status 10 for the backdated order, and the pending list looks
            // for this.
            db.Work_Order_Logs.Add(new WorkOrderLogs { id_work_order = mine, id_estatus = 10 });
            return await db.SaveChangesAsync();
        });
        // A default pagination with branch L. Of the two orders, only the backdated one with a
        // status 10 log is pending.
        var pending = await WO(s => s.GetListPending(new IPaginationUtility(), o.Branch.id_branch));
        Assert.Equal((1, mine), (pending.total_records, Assert.Single(pending.results).id_work_order));

        // A company's order without a patient is found by its number, and listed.
        var nim = (await o.Order(theirs)).nim;
        // The patient is removed from the company order by a direct update.
        await factory.Data(db => db.WorkOrder.Where(x => x.id_work_order == theirs).ExecuteUpdateAsync(x => x.SetProperty(w => w.id_patient, (int?)null)));
        // Without a patient the order is still found by its nim, with an empty name_patient.
        Assert.Equal("", Assert.Single(await WO(s => s.SearchWorkOrderFromNim(nim))).name_patient);
        Assert.Contains(await WO(s => s.List()), x => x.id_work_order == theirs);
    }

    [Fact]
    public async Task Detail_doctors_comments_status_discounts_and_update()
    {
        var o = await Orders.Seed(factory, "U");
        int id = (await o.Create((Orders.Cash, 500))).id_work_order;
        var doctor = await Add(new Doctor { name = "dr house", Specialty = new Specialty { name = "medicina" } });

        // A doctor is linked to the order twice. The detail must still show a single link.
        await WO(s => s.SaveDoctor(id, doctor.id_doctor));
        await WO(s => s.SaveDoctor(id, doctor.id_doctor)); // already linked: not linked again
        // The doctor's name comes back in upper case.
        Assert.Equal("DR HOUSE", Assert.Single((await WO(s => s.DetailWorkOrder(id))).listDoctorsWorkOrders).name);
        int link = await factory.Data(db => db.WorkOrderDoctors.Where(x => x.id_work_order == id).Select(x => x.id_work_order_doctor).SingleAsync());
        // The link is removed by its own id. A second removal of the same link is reported as not
        // found.
        await WO(s => s.DeleteDoctor(link));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => WO(s => s.DeleteDoctor(link)));

        // Saving a global comment for an order that exists succeeds. For an order id that doesn't
        // exist it is not found.
        await WO(s => s.SaveGlobalCommentsWorkOrder(new WorkOrderComments { id_work_order = id, comment = "REPETIR" }));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => WO(s => s.SaveGlobalCommentsWorkOrder(new WorkOrderComments { id_work_order = -1 })));
        // This sets status 10 as the cashier, and the assertion below reads it back from the
        // order.
        await WO(s => s.UpdateStatusWorkOrder(new WorkOrderUpdateStatus { id_work_order = id, id_estatus_order = 10 }, o.User.id_user));
        // The order's information is returned when the authorizer credentials are valid.
        var info = await WO(s => s.GetInformationWorkOrder(new GetInformationWorkOrder { id_work_order = id, username = "1001", password = "htds-1001" }));
        Assert.Equal((id, 10), (info.id_work_order, (await o.Order(id)).id_estatus_order));
        // A two-byte upload named orden.PDF, with an upper-case extension.
        var scan = new Microsoft.AspNetCore.Http.FormFile(new MemoryStream(new byte[] { 1, 2 }), 0, 2, "medical_order", "orden.PDF");
        await WO(s => s.UpdateFilesPatient(id, new FilesPatientViewModel { medical_order = scan }));
        var saved = Path.Combine(KernelFactory.HostFolder, "Storage", "Work_Orders", "Medical_Orders", (await o.Order(id)).medical_order!);
        // The medical order is stored under Storage/Work_Orders/Medical_Orders with a lower-case
        // .pdf extension.
        Assert.True(File.Exists(saved) && saved.EndsWith(".pdf"));
        // The file is removed so that the host folder doesn't keep it between runs.
        File.Delete(saved);
        // An order id that doesn't exist is refused with a conflict when files are uploaded.
        await Assert.ThrowsAsync<KernelConflictException>(() => WO(s => s.UpdateFilesPatient(-1, new FilesPatientViewModel())));

        // The update adds a second entry for the same exam and a 100 card payment, and sets
        // observations.
        await WO(s => s.UpdateWorkOrder(new WorkOrderUpdateViewModel
        {
            id_work_order = id, id_user = o.User.id_user, id_patient = o.Patient.id_patient, id_branch = o.Branch.id_branch, id_printer_point = 1,
            observations = "EN AYUNAS", print_results = true,
            listPayMethods = new() { new WorkOrderUpdatePayMethodsViewModel { id_pay_method = Orders.Card, amount = 100 } },
            listTest = new() { new WorkOrderUpdateTest { id_exam = o.Exam.id_exam, id_price = o.Price.id_price, specimenExam = new SpecimenExamVIewModel { check_specimen = true } } }
        }));
        var updated = await o.Order(id);
        // The order now has two exams and payments of 600: the first 500 in cash plus the 100 by
        // card.
        Assert.Equal(("EN AYUNAS", 2, 600m), (updated.observations, updated.WorkOrderExams!.Count, updated.WorkOrderPayments!.Sum(x => x.amount)));

        await Add(new Profile { code = "QX" + o.Branch.code, name = "SIN ORDEN", abbreviation = "QX" }); // profile ids run ahead of order-profile ids
        var (profile, _) = await Profile(o);
        // An auto-redeemed common discount is set on the profile item, and the tuple below gives
        // it 10 percent.
        profile.id_common_discount = (await factory.Data(db => Task.FromResult(db.Row(new CommonDiscount { name = "COMUN", code = "COMUN", auto_redeem = true })))).id_common_discount;
        (profile.auto_redeem, profile.discount) = (true, 10);
        // The X-ray pays 500 less a 5 percent special discount, which is 475, and the profile pays
        // 300 less 10 percent, which is 270.
        var withDiscount = WithProfile(o, profile, 475 + 270);
        withDiscount.listExamProfile[0].id_special_discount = (await Add(new SpecialDiscount { id_user = o.User.id_user })).id_special_discount;
        withDiscount.listExamProfile[0].discount = 5;
        // This is the second order of branch U today, so its nim ends in 0002, which the filter by
        // nim below relies on.
        int discounted = (await o.Create(withDiscount)).id_work_order;
        var discount = Assert.Single(await WO(s => s.GetWorkOrdersDiscounts(Today, Today, 1, "NA")));
        // The discount report's type 1 holds the special discount: price 500, discount 25, net
        // 475.
        Assert.Equal((500f, 25f, 475f, "Descuento especial"), (discount.price, discount.discount, discount.price_discount, discount.type_discount));
        var common = Assert.Single(await WO(s => s.GetWorkOrdersDiscounts(Today, Today, 2, "NA")));
        // Type 2 holds the common discount on the profile: price 300, discount 30, net 270.
        Assert.Equal((300f, 30f, 270f, "Descuento comun", profile.id_profile), (common.price, common.discount, common.price_discount, common.type_discount, common.id_profile));
        // With type 0 and a nim, the report lists both discounted rows of that order.
        Assert.Equal(2, (await WO(s => s.GetWorkOrdersDiscounts(Today, Today, 0, $"U{DateTime.Now:yyMMdd}0002"))).Count);
        Both(o, await WO(s => s.GetInformationWorkOrder(new GetInformationWorkOrder { id_work_order = discounted, username = "1001", password = "htds-1001" })));

        // The discount of a profile with curves is taken on the order's running total; the catalog price stays.
        // The curve is priced once for the profile's two exams: 500 + 100, less 10%, is paid.
        profile.curves_aux = new() { new() { price = 100 } };
        // Although 2000 is paid, the stored payments are checked below against the discounted
        // total.
        var curved = await o.Create(WithProfile(o, profile, 2000));
        Assert.Equal(540m, (await o.Order(curved.id_work_order)).WorkOrderPayments!.Sum(x => x.amount));
        // The profile's price row still reads 300 after the curve and the discount.
        Assert.Equal(300m, await factory.Data(db => db.ProfilePrices.Where(x => x.id_profile_price == profile.id_price).Select(x => x.price).SingleAsync()));
    }

    [Fact]
    public async Task Devolution_and_delete()
    {
        var o = await Orders.Seed(factory, "V");
        var order = await o.Order((await o.Create((Orders.Cash, 500))).id_work_order);
        int exam = order.WorkOrderExams!.Single().id_work_order_exam;

        // Returns the full 500 of the order's single exam for reason 1, with no payments back.
        await WO(s => s.SaveDevolution(new WorkOrderSaveDevolution
        {
            id_user = o.User.id_user, id_branch = o.Branch.id_branch, listPayments = new(),
            listDevolutions = new ListDevolutions { id_work_order = order.id_work_order, id_return_reason = 1, listTestDevolution = new() { new ListTestDevolution { id_work_order_exam = exam, amount = 500 } } }
        }));
        // The returned exam is marked as cancelled.
        Assert.True((await o.Order(order.id_work_order)).WorkOrderExams!.Single().is_canceled);
        var devolution = await factory.Data(db => db.WorkOrderDevolution.SingleAsync(x => x.id_work_order == order.id_work_order));
        // One devolution row of 500, with work order status 11.
        Assert.Equal((500m, 11), (devolution.amount, devolution.id_status_work_order));

        // Delete removes the order row. Deleting it again is reported as not found.
        await WO(s => s.Delete(order.id_work_order));
        Assert.False(await factory.Data(db => db.WorkOrder.AnyAsync(x => x.id_work_order == order.id_work_order)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => WO(s => s.Delete(order.id_work_order)));
    }

    [Fact]
    public async Task Specimen_check_and_the_day_work_sheet()
    {
        var o = await Orders.Seed(factory, "S");
        var (profile, _) = await Profile(o);
        var order = await o.Order((await o.Create(WithProfile(o, profile))).id_work_order);
        // The work sheet covers today, branch S, the X-ray's section and this order's nim, printed
        // as a list.
        var sheet = new WorkSheetDayViewModel { date = DateTime.Today, date2 = DateTime.Today, id_branch = o.Branch.id_branch, id_section = o.Exam.id_section, nim = order.nim,
            checkTypePrint = "list", list_sections = new() { new() { id_section = o.Exam.id_section } } };

        // Only the X-ray is listed, since the sheet filters on the X-ray's section.
        Assert.Equal(o.Exam.name, Assert.Single(await WO(s => s.GetExamsCheckSpecimen(sheet))).name_exam);
        // Range 0 to 1 covers order number 0001 of the day.
        var range = new DataFromRangeNim { date_range_nim = DateTime.Today, branch_range_nim = o.Branch.id_branch, init_range_nim = 0, end_range_nim = 1, list_sections = sheet.list_sections };
        Assert.Equal(order.nim, Assert.Single(await WO(s => s.GetWorkOrdersFromRangeNim2(range))).nim);
        // The service returns the name of a PDF it writes under Storage/Temp.
        string pdf = await WO(s => s.GetDownloadSheetWorkDay(sheet));
        Assert.True(File.Exists(Path.Combine(KernelFactory.HostFolder, "Storage", "Temp", pdf)));
        // by day, within a range of order numbers (the nim's last four digits), for the order's branch
        Task<List<ExamSpecimenCheck>> InRange(int from, int to) => Svc(s => s.GetExamsCheckSpecimenList(DateTime.Today, DateTime.Today, 0, from, to, sheet.list_sections, o.Exam.id_exam, new() { new() { id_branch = o.Branch.id_branch } }));
        // Order 0001 is in the range 1 to 2. The patient's name joins name, paternal and maternal
        // surnames, and the maternal one is the seed code S.
        Assert.Equal("ANA LOPEZ S", Assert.Single(await InRange(1, 2)).name_patient);
        // The range 2 to 3 leaves out order 0001.
        Assert.Empty(await InRange(2, 3));

        // Unchecks one specimen of the order.
        Task<string> Uncheck(int specimen) => WO(s => s.CheckSpecimenFromWorkOrder(new WorkOrderCheckSpecimenViewModel { id_work_order = order.id_work_order, list_specimens = new() { new() { id_specimen = specimen, check_specimen = false } } }));
        // Unchecking returns the text "exito".
        Assert.Equal("exito", await Uncheck(profile.array_specimens[0].id_specimen));
        Assert.Single(await WO(s => s.GetExamsCheckSpecimen(sheet))); // the serum's exams only: the X-ray keeps its sample
        // Unchecking the X-ray's specimen too leaves no exams on the check list.
        await Uncheck(o.Exam.id_specimen);
        Assert.Empty(await WO(s => s.GetExamsCheckSpecimen(sheet)));
    }

    [Fact]
    public async Task Results_not_validated()
    {
        var o = await Orders.Seed(factory, "T");
        // The X-ray gets an analyte, so its results have something to validate.
        await Add(new Analyte { id_exam = o.Exam.id_exam, name = "DENSIDAD", code = "DEN" });
        var order = await o.Order((await o.Create((Orders.Cash, 500))).id_work_order);
        await Add(new WorkOrderExamResult { id_exam = o.Exam.id_exam, id_work_order_exam = order.WorkOrderExams!.Single().id_work_order_exam }); // captured, no value yet
        int uncaptured = (await o.Create((Orders.Cash, 500))).id_work_order; // no result row at all

        var list = await WO(s => s.ListNimNotValidations(Today, Today));
        var pending = Assert.Single(list, x => x.id_work_order == order.id_work_order);
        // A captured result row without a value is reported with the status "Analito sin
        // resultado".
        Assert.Equal("Analito sin resultado", Assert.Single(Assert.Single(pending.ListTestNotValidations).ListAnalitesNotValidations).status);
        // An order with no result row at all gets the same status for its analyte.
        Assert.Equal("Analito sin resultado", Assert.Single(Assert.Single(Assert.Single(list, x => x.id_work_order == uncaptured).ListTestNotValidations).ListAnalitesNotValidations).status);
        // The report for today, asked for as Excel, returns a non-empty value.
        string excel = await WO(s => s.DownloadReportNimNotValidation(Today, Today, downloadExcel: true));
        Assert.False(string.IsNullOrEmpty(excel));
        // A date range without orders makes the report throw a forbidden exception.
        await Assert.ThrowsAsync<KernelForbiddenException>(() => WO(s => s.DownloadReportNimNotValidation("2000-01-01", "2000-01-01", true)));
    }

    [Fact]
    public async Task Dashboards_and_charts_count_urgent_orders()
    {
        var o = await Orders.Seed(factory, "D");
        var urgent = o.Model((Orders.Cash, 500));
        // The one exam is marked urgent, and the urgent and critical counts below pick it up.
        urgent.listExamProfile[0].is_urgent = true;
        var order = await o.Order((await o.Create(urgent)).id_work_order);
        // A cash income of 100 with payment 1 and a card or transfer income of 50 with payment 2.
        // The third row, with operation false, is an expense of 30.
        await Add(new IncomeCashier { id_branch = o.Branch.id_branch, id_payment = 1, operation = true, cash = 100, registration_date = DateTime.Now });
        await Add(new IncomeCashier { id_branch = o.Branch.id_branch, id_payment = 2, operation = true, cash = 50, registration_date = DateTime.Now });
        await Add(new IncomeCashier { id_branch = o.Branch.id_branch, id_payment = 1, operation = false, cash = 30, registration_date = DateTime.Now });
        // A date cut starting today for the branch.
        await Add(new DateCut { id_branch = o.Branch.id_branch, initial_date = DateTime.Today });

        string tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        // This filters by line, today to tomorrow, status 1 and this cashier. It finds the one
        // order, with one exam and one patient.
        var byLine = await WO(s => s.DetailDashboard(o.Branch.id_commercial_line, null, Today, tomorrow, status_work_order: 1, id_user: o.User.id_user));
        Assert.Equal((1, 1, order.nim, 1), (byLine.total_Work_Orders, byLine.total_ExamAndPerfil, Assert.Single(byLine.WorkOrderDetailPatient).nim, byLine.total_Patient));
        var oneDay = await WO(s => s.DetailDashboard(o.Branch.id_commercial_line, null, Today, Today)); // the end day counts whole
        Assert.Equal((1, order.nim), (oneDay.total_Work_Orders, Assert.Single(oneDay.WorkOrderDetailPatient).nim));
        Assert.Equal(1, (await WO(s => s.DetailDashboard(o.Branch.id_commercial_line, order.nim))).total_Work_Orders); // by nim, no dates
        // Each tuple sets one filter that matches nothing, either a status of 9, a user of -1, a
        // company of -1, or is_pending set to 1. Each must give zero orders.
        foreach (var (status, user, company, pending) in new (int?, int?, int?, int?)[] { (9, null, null, null), (null, -1, null, null), (null, null, -1, null), (null, null, null, 1) })
        {
            var none = await WO(s => s.DetailDashboard(o.Branch.id_commercial_line, null, Today, tomorrow, status, user, company, pending));
            Assert.Equal((0, 0), (none.total_Work_Orders, none.WorkOrderDetailPatient.Count));
        }
        Assert.Single((await WO(s => s.DetailDashboardbyNim(o.User.id_user, order.nim))).WorkOrderDetailPatient);
        // With every filter null, the branch dashboard counts the branch's one order and one
        // patient.
        var branch = await Svc(s => s.Get_Dashboard(o.Branch.id_branch, null, null, null, null, null, null, null));
        Assert.Equal((1, 1), (branch.total_Work_Orders, branch.total_Patient));
        var payments = await WO(s => s.DetailCashPayments(o.Branch.id_commercial_line));
        // The cash payments list the 500 under EFECTIVO.
        Assert.Equal(("EFECTIVO", 500m), (Assert.Single(payments.WorkOrderDetailPatient).nameMethod, payments.WorkOrderDetailPatient[0].amount));

        var counts = await WO(s => s.DetailUrgentCriticTest(null, null, nim: order.nim));
        // One urgent order and one urgent test, found by the order's nim.
        Assert.Equal((1, 1), (counts.total_workOrders_urgent_critic, counts.total_test_urgent_critic));
        Assert.Equal(order.nim, Assert.Single(await WO(s => s.ListDetailUrgentCriticTest(null, null, nim: order.nim))).nim);
        var chart = await WO(s => s.GetChartWorkOrderUrgentCritics(Today, Today));
        // The chart labels its days as dd/MM/yyyy.
        Assert.Contains(DateTime.Today.ToString("dd/MM/yyyy"), chart.Categories);

        var amount = await WO(s => s.DetailAmount(o.User.id_user, o.Branch.id_branch));
        // The total is 100 in cash plus 50 by card or transfer, less 30 in expenses, which gives
        // 120.
        Assert.Equal((100m, 50m, 30m, 120m), (amount.income_cash, amount.income_card_transfer, amount.expenses, amount.total));

        // Pending: an order of an earlier day that took status 10 today
        int late = (await o.Create((Orders.Cash, 500))).id_work_order;
        // The new order is backdated one day. The status 10 update below is then made today.
        await factory.Data(async db => { (await db.WorkOrder.FindAsync(late))!.created_at = DateTime.Today.AddDays(-1); return await db.SaveChangesAsync(); });
        await WO(s => s.UpdateStatusWorkOrder(new WorkOrderUpdateStatus { id_work_order = late, id_estatus_order = 10 }, o.User.id_user));
        // From yesterday, with is_pending set, only the backdated order is found.
        var earlier = await WO(s => s.DetailDashboard(o.Branch.id_commercial_line, null, DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), tomorrow, is_pending: 1));
        Assert.Equal((1, late), (earlier.total_Work_Orders, Assert.Single(earlier.WorkOrderDetailPatient).id_work_order));
    }

    [Fact]
    public async Task Company_and_patient_orders_to_invoice_and_the_excel_list()
    {
        var o = await Orders.Seed(factory, "B");
        var company = await NewCompany("B");
        var (profile, _) = await Profile(o);
        int mine = (await o.Create(WithProfile(o, profile))).id_work_order;
        // The company's agreement (credit) takes 10 % off the X-ray and the profile; its movements are typed as the statements chart them
        var agreement = await factory.Data(db =>
        {
            // Agreement movement types 1 to 3 are inserted only when missing, so reruns in the
            // same database don't clash.
            foreach (var (type, name) in new[] { (1, "Examen"), (2, "Perfil"), (3, "Descuento") })
                _ = db.Set<TypeAgreementTransaction>().Find(type) ?? db.Row(new TypeAgreementTransaction { id_type_agreement_transaction = type, name = name });
            // A credit agreement of the company on the branch's line, with a limit of 10000,
            // active and valid for 30 days.
            var credit = db.Row(new Agreement { id_company = company.id_company, id_commercial_line = o.Branch.id_commercial_line, FinancingMethods = new FinancingMethods { name = "CREDITO" },
                credit_limit = 10000, status = true, validity = DateTime.Today.AddDays(30) });
            db.Row(new AgreementPeriod { id_agreement = credit.id_agreement, from = DateTime.Today.AddMonths(-1), to = DateTime.Today }); // closed
            return Task.FromResult(credit);
        });
        // With 10 percent off each item, the X-ray pays 450 and the profile 270.
        var model = WithProfile(o, profile, 450 + 270);
        // Both items are put on the agreement at 10 percent.
        model.listExamProfile.ForEach(x => (x.id_agreement, x.discount) = (agreement.id_agreement, 10));
        int theirs = (await ForCompany(o, company, model)).id_work_order;
        var moves = await factory.Data(db => db.AgreementTransaction.Where(x => x.id_work_order == theirs).OrderBy(x => x.id_agreement_transaction).Select(x => new { x.amount, x.id_type_agreement_transaction, x.AgreementPeriod!.to }).ToListAsync());
        // Each item is charged at its full price and its discount is credited back: -500 then 50
        // for the X-ray, and -300 then 30 for the profile.
        Assert.Equal(new[] { (-500m, 1, (DateTime?)null), (50m, 3, null), (-300m, 2, null), (30m, 3, null) }, moves.Select(x => (x.amount, x.id_type_agreement_transaction, x.to))); // all in the open period
        // A profile that takes the used credit (720) over the limit is refused.
        await factory.Data(db => db.Agreements.Where(x => x.id_agreement == agreement.id_agreement).ExecuteUpdateAsync(x => x.SetProperty(a => a.credit_limit, (decimal?)800)));
        // Only the profile remains. The used credit is 500 + 300 - 50 - 30, which is 720, and
        // adding 270 gives 990, over the limit of 800.
        var over = WithProfile(o, profile, 270);
        over.listExamProfile.RemoveAt(0);
        over.listExamProfile.ForEach(x => (x.id_agreement, x.discount) = (agreement.id_agreement, 10));
        // Going over the credit limit is refused with a not-found exception.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => ForCompany(o, company, over));

        // The patient's orders to invoice hold only the order made without a company.
        var client = Assert.Single(await Svc(s => s.get_client_orders_invoice(o.Patient.id_patient)));
        // The prices listed are the catalog prices, 500 and 300, not the discounted ones.
        Assert.Equal((mine, "500,300"), (client.id_work_order, string.Join(",", client.ExamsProfiles.Select(x => x.price))));
        var byCompany = Assert.Single(await WO(s => s.GetInfoWorkOrderByCompany(company.id_company)));
        Assert.Equal((theirs, "500,300"), (byCompany.id_work_order, string.Join(",", byCompany.ExamsProfiles.Select(x => x.price))));
        Assert.Equal(theirs, Assert.Single(await WO(s => s.GetInfoWorkOrderInvoiceClient(company.id_company))).id_work_order);
        // The company's invoice list for today, filtered by the X-ray exam, holds the company
        // order.
        Assert.Equal(new[] { 500m, 300m }, Assert.Single(await Svc(s => s.GetListInvoiceAsync(company.id_company, o.Exam.id_exam, 0, Today, Today))).ExamsProfiles.Select(x => x.price));
        // A date range long past gives an empty list.
        Assert.Empty(await Svc(s => s.GetListInvoiceAsync(company.id_company, 0, 0, "2000-01-01", "2000-01-02")));
        var row = Assert.Single(await Svc(s => s.List_Excel(o.Branch.id_branch)));
        // The Excel row for the branch numbers the order 1 and names its company.
        Assert.Equal((1, company.name), (row.consecutivo, row.company));
    }

    [Fact]
    public async Task Reprint_queues_the_stickers_and_the_ticket()
    {
        var o = await Orders.Seed(factory, "P");
        int id = (await o.Create((Orders.Cash, 500))).id_work_order;
        // Tasks are counted first so that only the rows this test queues are read below, by id
        // order.
        int before = await factory.Data(db => db.PrinterTasks.CountAsync());

        // Reprints the X-ray's stickers to printer point 7 and returns the file name of the task
        // it queued.
        string stickers = await WO(s => s.RePrint(id, 7, new() { new ExamProfileViewModel { id = o.Exam.id_exam, type = "exam" } }));
        // Queues the order's ticket again to point 7. The lambda returns 0 only to fit Svc's
        // Task<T>.
        await Svc(async s => { await s.print_ticket_update(id, 7); return 0; });

        var queued = await factory.Data(db => db.PrinterTasks.OrderBy(x => x.id_printer_task).Skip(before).ToListAsync());
        // Three tasks at point 7: first the stickers named by RePrint, then a second non-document
        // task, and last the ticket as a document.
        Assert.Equal(new[] { (7, stickers, false), (7, queued[1].filename, false), (7, queued[2].filename, true) }, queued.Select(x => (x.id_printer_point, x.filename, x.is_document)));
    }
}
