using Kernel.Domain.DTO.Configuration.ProcessExam;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Services;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Kernel.Tests;

public class CaptureTests(KernelFactory factory) : IClassFixture<KernelFactory>
{
    public record Lab(int order, int woe, int exam, int analyte, int exam_method, int method, int child, int adult, int adult_alert, int adult_text, int user, int branch);

    /// <summary>
    /// A 35-year-old woman's order (status 1) with one glucose exam (status 1): its analyte has a child range for anyone and an
    /// adult range for women, each with its number alert (70-100) and a text alert.
    /// </summary>
    private Task<Lab> Order(string nim) => factory.Data(db =>
    {
        foreach (var id in new[] { 1, 2, 3, 4, 5, 6, 10, 17 })
            if (!db.Status.Any(x => x.id_estatus == id))
                db.Row(new Status { id_estatus = id, name = "S" + id });
        var woman = new Gender { name = "FEMENINO" };
        var patient = db.Row(new Patient { name = "Lucia", paternal_surname = "Perez", maternal_surname = "Gomez", birthday = DateTime.Today.AddYears(-35), Gender = woman });
        var order = db.Row(new WorkOrder { nim = nim, id_patient = patient.id_patient, id_estatus_order = 1, created_at = DateTime.Now, branch = new Branch { name = "Matriz" }, IncomeType = new IncomeType { name = "PARTICULAR" } });
        var exam = db.Row(new Exam { code = "GLU", name = "GLUCOSA" });
        var method = db.Row(new Method { name = "Enzimatico", code = "ENZ" });
        var examMethod = db.Row(new ExamMethod { id_exam = exam.id_exam, id_method = method.id_method, name = "Enzimatico", code = "ENZ", is_active = true });
        var analyte = db.Row(new Analyte { id_exam = exam.id_exam, name = "Glucosa", AnalyteNumber = new AnalyteNumber { integers = 3, decimals = 1 } });
        (AnalyteAgeGenderRange range, AnalyteNumberAlert alert, AnalyteTextAlert text) Range(int from, int to, int? gender)
        {
            var range = db.Row(new AnalyteAgeGenderRange { id_analyte = analyte.id_analyte, id_exam_method = examMethod.id_exam_method, days_from = from, days_to = to, id_gender = gender, is_active = true });
            return (range, db.Row(new AnalyteNumberAlert { id_analyte_age_gender_range = range.id_analyte_age_gender_range, normal_min = 70, normal_max = 100, is_active = true }),
                db.Row(new AnalyteTextAlert { id_analyte_age_gender_range = range.id_analyte_age_gender_range, text = "Hiperglucemia", is_active = true }));
        }
        var child = Range(0, 4000, null);
        var adult = Range(4000, 40000, woman.id_gender);
        var woe = db.Row(new WorkOrderExam { id_work_order = order.id_work_order, id_exam = exam.id_exam, id_estatus_exam = 1 });
        return Task.FromResult(new Lab(order.id_work_order, woe.id_work_order_exam, exam.id_exam, analyte.id_analyte, examMethod.id_exam_method, method.id_method,
            child.range.id_analyte_age_gender_range, adult.range.id_analyte_age_gender_range, adult.alert.id_analyte_number_alert, adult.text.id_analyte_text_alert, order.id_user, order.id_branch));
    });

    private Task Capture(Lab lab, string value) => factory.Call<IExamService>(s => ((ExamService)s).SaveCapture(new SaveCapture
    {
        id_work_order = lab.order, bacteriums_capture = [],
        analytes_capture = [new() { id = lab.analyte, capture = value, id_exam = lab.exam, id_work_order_exam = lab.woe, id_type_analyte = 3, sub_id = "",
            id_exam_method_main = lab.method, id_exam_method = lab.exam_method, id_app_code_or_method_exam = lab.exam_method }]
    }, lab.user));

    private Task<(int? exam, int order)> Statuses(Lab lab) => factory.Data(async db =>
        ((await db.WorkOrderExam.SingleAsync(x => x.id_work_order_exam == lab.woe)).id_estatus_exam, (await db.WorkOrder.SingleAsync(x => x.id_work_order == lab.order)).id_estatus_order));

    private Task<List<WorkOrderExamAnalyte>> Values(Lab lab) => factory.Data(db =>
        db.WorkOrderExamAnalyte.Where(x => x.WorkOrderExamResult.id_work_order_exam == lab.woe).OrderBy(x => x.id_work_order_exam_analyte).ToListAsync());

    [Fact]
    public async Task SaveCapture_stores_the_value_with_the_patients_range_and_its_alerts()
    {
        var lab = await Order("C1001");
        await Capture(lab, "120.5"); // above the adult range's 70-100: stored with that range's number and text alerts
        await Capture(lab, "120.5"); // the same value again adds no row
        await Capture(lab, "95");

        var values = await Values(lab);
        Assert.Equal(new float?[] { 120.5f, 95f }, values.Select(x => x.number));
        var first = values[0];
        Assert.Equal((lab.adult, lab.adult_alert, $"[{lab.adult_text}]", lab.method, lab.exam_method),
            (first.id_analyte_age_gender_range, first.id_analyte_number_alert, first.ids_analyte_text_alerts, first.id_method, first.id_app_code_or_method_exam));
        Assert.Equal((3, 2), await Statuses(lab));
    }

    [Fact]
    public async Task An_exam_is_released_only_once_validated()
    {
        var lab = await Order("C2001");
        await Capture(lab, "88");
        var release = new ReleaseExam { id_work_order_exam = lab.woe, id_exam = lab.exam, id_analyte = lab.analyte, sub_id = "" };

        await factory.Call<IExamService, bool>(s => ((ExamService)s).ReleaseExam(release, lab.user));
        Assert.Equal(3, (await Statuses(lab)).exam); // not validated: the release is refused, the exam stays captured

        await factory.Call<IExamService>(s => ((ExamService)s).ValidateAnalyte(release, lab.user));
        Assert.Equal((4, 4), await Statuses(lab));
        Assert.Equal(lab.user, (await Values(lab)).Single().id_user_validation);

        Assert.True(await factory.Call<IExamService, bool>(s => ((ExamService)s).ReleaseExam(release, lab.user)));
        Assert.Equal(6, (await Statuses(lab)).exam);
    }

    [Fact]
    public async Task Released_orders_are_listed_authorized_and_their_validation_removed()
    {
        var lab = await Order("C3042");
        await Capture(lab, "130");
        var release = new ReleaseExam { id_work_order_exam = lab.woe, id_exam = lab.exam, id_analyte = lab.analyte, sub_id = "" };
        await factory.Call<IExamService>(s => ((ExamService)s).ValidateAnalyte(release, lab.user));
        await factory.Call<IExamService, bool>(s => ((ExamService)s).ReleaseExam(release, lab.user));

        var all = await factory.Call<IProcessExamService, List<ResultWorkOrders>>(s => s.ListNims(new GetListNim { type = "all" }));
        Assert.Equal(("Lucia Perez Gomez", "Matriz", "PARTICULAR", 199), all.Where(x => x.nim == "C3042").Select(x => (x.patient, x.branch, x.type_income, x.id_company!.Value)).Single());
        var range = new DataFromRangeNim2 { date_range_nim = DateTime.Today, branch_range_nim = lab.branch, init_range_nim = 3040, end_range_nim = 3042 };
        Assert.Equal("C3042", (await factory.Call<IProcessExamService, List<ResultWorkOrders>>(s => s.ListNimsFromRangeNim(range))).Single().nim);
        Assert.Empty(await factory.Call<IProcessExamService, List<ResultWorkOrders>>(s => s.ListNimsFromRangeNim(new DataFromRangeNim2 { date_range_nim = DateTime.Today, branch_range_nim = lab.branch, init_range_nim = 3043, end_range_nim = 3099 })));
        Assert.Equal("GLUCOSA", (await factory.Call<IProcessExamService, ListProfilesAndExams>(s => s.ListProfileAndExams(lab.order))).exams.Single().name);

        await factory.Call<IProcessExamService>(s => s.Authorized([lab.order], lab.user));
        Assert.Equal(10, (await Statuses(lab)).exam);

        await factory.Call<IProcessExamService>(s => s.RemoveValidation([new ListRemoveValidation { id_work_order_exam = lab.woe }], lab.order, lab.user));
        Assert.Equal((3, 5), await Statuses(lab));
        Assert.Null((await Values(lab)).Single().date_validation);
        Assert.Null((await factory.Data(db => db.WorkOrderExamResult.SingleAsync(x => x.id_work_order_exam == lab.woe))).release_date);
        Assert.Empty((await factory.Call<IProcessExamService, ListProfilesAndExams>(s => s.ListProfileAndExams(lab.order))).exams);
    }

    [Fact]
    public async Task Removing_one_exams_validation_links_the_ranges_active_alerts_again()
    {
        var lab = await Order("C4001");
        await Capture(lab, "150");
        var release = new ReleaseExam { id_work_order_exam = lab.woe, id_exam = lab.exam, id_analyte = lab.analyte, sub_id = "" };
        await factory.Call<IExamService>(s => ((ExamService)s).ValidateAnalyte(release, lab.user));
        var newer = await factory.Data(async db =>
        {
            var old = await db.AnalyteNumberAlerts.SingleAsync(x => x.id_analyte_number_alert == lab.adult_alert);
            old.is_active = false;
            var text = await db.AnalyteTextAlerts.SingleAsync(x => x.id_analyte_text_alert == lab.adult_text);
            text.is_active = false;
            await db.SaveChangesAsync();
            return db.Row(new AnalyteNumberAlert { id_analyte_age_gender_range = lab.adult, normal_min = 60, normal_max = 110, is_active = true }).id_analyte_number_alert;
        });

        await factory.Call<IProcessExamService>(s => s.RemoveValidationFromExamOrProfile(lab.woe, lab.user));
        var value = (await Values(lab)).Single();
        Assert.Equal((null, (int?)null, (int?)newer, (string?)null), (value.date_validation, value.id_user_validation, value.id_analyte_number_alert, value.ids_analyte_text_alerts));
        Assert.Equal(3, (await Statuses(lab)).exam);
    }
}
