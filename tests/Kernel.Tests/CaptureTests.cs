/*
 * Integration tests of result capture, validation, release by exam and by section, authorization,
 * validation removal, method changes, imaging files and microbiology results. Order seeds one
 * single-analyte order per test, with a 35-year-old patient and two age ranges. Capture posts
 * values through IExamService.SaveCapture, and Statuses and Values read the resulting exam and
 * order statuses and stored values straight from the database. Tests then drive IExamService and
 * IProcessExamService and compare those statuses and rows. Each test uses its own nim, so tests
 * sharing the fixture's database keep their orders apart.
 */
using Kernel.Domain.DTO.Configuration.ProcessExam;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.Interfaces;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.Exceptions;
using Microsoft.AspNetCore.Http;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Kernel.Tests;

public class CaptureTests(KernelFactory factory) : IClassFixture<KernelFactory>
{
    /// <summary>
    /// Ids of one seeded order: child and adult are range ids, and adult_alert and adult_text are
    /// the alerts of the adult range. method is the Method row, while exam_method is its link to
    /// the exam.
    /// </summary>
    public record Lab(int order, int woe, int exam, int analyte, int exam_method, int method, int child, int adult, int adult_alert, int adult_text, int user, int branch);

    /// <summary>
    /// A 35-year-old woman's order (status 1) with one glucose exam (status 1): its analyte has a child range for anyone and an
    /// adult range for women, each with its number alert (70-100) and a text alert.
    /// </summary>
    private Task<Lab> Order(string nim) => factory.Data(db =>
    {
        // Statuses are seeded only when missing, because every call to Order runs against the same
        // fixture database.
        foreach (var id in new[] { 1, 2, 3, 4, 5, 6, 10, 17 })
            if (!db.Status.Any(x => x.id_estatus == id))
                db.Row(new Status { id_estatus = id, name = "S" + id });
        // A new gender is made for each order, and the adult range is limited to it.
        var woman = new Gender { name = "FEMENINO" };
        // Born 35 years ago, the patient is about 12775 days old. That falls in the adult range of
        // 4000-40000 days, not the child range of 0-4000.
        var patient = db.Row(new Patient { name = "Lucia", paternal_surname = "Perez", maternal_surname = "Gomez", birthday = DateTime.Today.AddYears(-35), Gender = woman });
        // The order starts at status 1, with its branch and income type created inline.
        var order = db.Row(new WorkOrder { nim = nim, id_patient = patient.id_patient, id_estatus_order = 1, created_at = DateTime.Now, branch = new Branch { name = "Matriz" }, IncomeType = new IncomeType { name = "PARTICULAR" } });
        var exam = db.Row(new Exam { code = "GLU", name = "GLUCOSA" });
        var method = db.Row(new Method { name = "Enzimatico", code = "ENZ" });
        var examMethod = db.Row(new ExamMethod { id_exam = exam.id_exam, id_method = method.id_method, name = "Enzimatico", code = "ENZ", is_active = true });
        // The analyte allows 3 integer digits and 1 decimal.
        var analyte = db.Row(new Analyte { id_exam = exam.id_exam, name = "Glucosa", id_type_analyte_alt = 3, TypeAnalyte = new TypeAnalyte { name = "Numerico" }, AnalyteNumber = new AnalyteNumber { integers = 3, decimals = 1 } });
        (AnalyteAgeGenderRange range, AnalyteNumberAlert alert, AnalyteTextAlert text) Range(int from, int to, int? gender)
        {
            // Ranges hang off the exam method, not the exam.
            var range = db.Row(new AnalyteAgeGenderRange { id_analyte = analyte.id_analyte, id_exam_method = examMethod.id_exam_method, days_from = from, days_to = to, id_gender = gender, is_active = true });
            // Each range gets an active number alert of 70-100 and an active text alert.
            return (range, db.Row(new AnalyteNumberAlert { id_analyte_age_gender_range = range.id_analyte_age_gender_range, normal_min = 70, normal_max = 100, is_active = true }),
                db.Row(new AnalyteTextAlert { id_analyte_age_gender_range = range.id_analyte_age_gender_range, text = "Hiperglucemia", is_active = true }));
        }
        // The child range accepts any gender, while the adult range accepts only this patient's
        // gender.
        var child = Range(0, 4000, null);
        var adult = Range(4000, 40000, woman.id_gender);
        // The order exam starts at status 1.
        var woe = db.Row(new WorkOrderExam { id_work_order = order.id_work_order, id_exam = exam.id_exam, id_estatus_exam = 1 });
        return Task.FromResult(new Lab(order.id_work_order, woe.id_work_order_exam, exam.id_exam, analyte.id_analyte, examMethod.id_exam_method, method.id_method,
            child.range.id_analyte_age_gender_range, adult.range.id_analyte_age_gender_range, adult.alert.id_analyte_number_alert, adult.text.id_analyte_text_alert, order.id_user, order.id_branch));
    });

    /// <summary>
    /// Posts one value as text, with no bacteria. id_exam_method_main takes the Method id, while
    /// the two exam-method fields take the ExamMethod id. The saved items come back as a list.
    /// </summary>
    private Task<List<ItemAnalyteCapture>> Capture(Lab lab, string value) => factory.Call<IExamService, List<ItemAnalyteCapture>>(s => s.SaveCapture(new SaveCapture
    {
        id_work_order = lab.order, bacteriums_capture = [],
        analytes_capture = [new() { id = lab.analyte, capture = value, id_exam = lab.exam, id_work_order_exam = lab.woe, id_type_analyte = 3, sub_id = "",
            id_exam_method_main = lab.method, id_exam_method = lab.exam_method, id_app_code_or_method_exam = lab.exam_method }]
    }, lab.user));

    /// <summary>
    /// Returns the exam's status first and the order's status second.
    /// </summary>
    private Task<(int? exam, int order)> Statuses(Lab lab) => factory.Data(async db =>
        ((await db.WorkOrderExam.SingleAsync(x => x.id_work_order_exam == lab.woe)).id_estatus_exam, (await db.WorkOrder.SingleAsync(x => x.id_work_order == lab.order)).id_estatus_order));

    /// <summary>
    /// Values are ordered by id, so they come back in the order they were captured.
    /// </summary>
    private Task<List<WorkOrderExamAnalyte>> Values(Lab lab) => factory.Data(db =>
        db.WorkOrderExamAnalyte.Where(x => x.WorkOrderExamResult.id_work_order_exam == lab.woe).OrderBy(x => x.id_work_order_exam_analyte).ToListAsync());

    [Fact]
    public async Task SaveCapture_stores_the_value_with_the_patients_range_and_its_alerts()
    {
        var lab = await Order("C1001");
        var saved = Assert.Single(await Capture(lab, "120.5")); // above the adult range's 70-100: stored with that range's number and text alerts
        // The stored text alerts are a bracketed list of ids.
        Assert.Equal((lab.adult, lab.adult_alert, $"[{lab.adult_text}]"), (saved.id_analyte_age_gender_range, saved.id_analyte_number_alert, saved.ids_analyte_text_alerts));
        // Posting a value equal to the stored one saves nothing and returns an empty list.
        Assert.Empty(await Capture(lab, "120.5")); // the same value again adds no row
        // A different value is appended as a new row; it does not overwrite the first one.
        await Capture(lab, "95");

        var values = await Values(lab);
        Assert.Equal(new float?[] { 120.5f, 95f }, values.Select(x => x.number));
        var first = values[0];
        // Each stored value keeps the Method id and the exam-method id posted with it.
        Assert.Equal((lab.adult, lab.adult_alert, $"[{lab.adult_text}]", lab.method, lab.exam_method),
            (first.id_analyte_age_gender_range, first.id_analyte_number_alert, first.ids_analyte_text_alerts, first.id_method, first.id_app_code_or_method_exam));
        // After a capture the exam is at status 3 and the order at 2.
        Assert.Equal((3, 2), await Statuses(lab));

        // the alerts recorded on a value: its own list, which may be empty
        Task<List<ListAnalyteTextAlerts>> Recorded() => factory.Call<IExamService, List<ListAnalyteTextAlerts>>(s => s.GetAnalytesTextAlertsByAgeGender(lab.adult, first.id_work_order_exam_analyte));
        Assert.Equal(lab.adult_text, Assert.Single(await Recorded()).id_analyte_text_alert);
        // With the value's list emptied, no alert is returned, even though the range still holds
        // an active one.
        await factory.Data(async db => { (await db.WorkOrderExamAnalyte.FindAsync(first.id_work_order_exam_analyte))!.ids_analyte_text_alerts = "[]"; return await db.SaveChangesAsync(); });
        Assert.Empty(await Recorded());
    }

    [Fact]
    public async Task An_exam_is_released_only_once_validated()
    {
        var lab = await Order("C2001");
        await Capture(lab, "88");
        var release = new ReleaseExam { id_work_order_exam = lab.woe, id_exam = lab.exam, id_analyte = lab.analyte, sub_id = "" };

        // ReleaseExam returns a flag, which is ignored here; only the status is checked.
        await factory.Call<IExamService, bool>(s => s.ReleaseExam(release, lab.user));
        Assert.Equal(3, (await Statuses(lab)).exam); // not validated: the release is refused, the exam stays captured

        await factory.Call<IExamService>(s => s.ValidateAnalyte(release, lab.user));
        // Validation moves both the exam and the order to status 4 and records the validating
        // user.
        Assert.Equal((4, 4), await Statuses(lab));
        Assert.Equal(lab.user, (await Values(lab)).Single().id_user_validation);

        // A second exam at status 1 is added to the same order.
        await factory.Data(db => Task.FromResult(db.Row(new WorkOrderExam { id_work_order = lab.order, id_exam = lab.exam, id_estatus_exam = 1 })));
        Assert.False(await factory.Call<IExamService, bool>(s => s.ReleaseExam(release, lab.user))); // the order waits for its other exam
        Assert.Equal(6, (await Statuses(lab)).exam); // this exam is released all the same
    }

    [Fact]
    public async Task Released_orders_are_listed_authorized_and_their_validation_removed()
    {
        var lab = await Order("C3042");
        await Capture(lab, "130");
        var release = new ReleaseExam { id_work_order_exam = lab.woe, id_exam = lab.exam, id_analyte = lab.analyte, sub_id = "" };
        await factory.Call<IExamService>(s => s.ValidateAnalyte(release, lab.user));
        await factory.Call<IExamService, bool>(s => s.ReleaseExam(release, lab.user));

        var all = await factory.Call<IProcessExamService, List<ResultWorkOrders>>(s => s.ListNims(new GetListNim { type = "all" }));
        // The patient's three names are joined with spaces, and the branch and income type are
        // given by name.
        Assert.Equal(("Lucia Perez Gomez", "Matriz", "PARTICULAR", 199), all.Where(x => x.nim == "C3042").Select(x => (x.patient, x.branch, x.type_income, x.id_company!.Value)).Single());
        // The nim range is compared on the nim's digits, so C3042 falls inside 3040-3042 and
        // outside 3043-3099. The range is also filtered by today's date and the order's branch.
        var range = new DataFromRangeNim2 { date_range_nim = DateTime.Today, branch_range_nim = lab.branch, init_range_nim = 3040, end_range_nim = 3042 };
        Assert.Equal("C3042", (await factory.Call<IProcessExamService, List<ResultWorkOrders>>(s => s.ListNimsFromRangeNim(range))).Single().nim);
        Assert.Empty(await factory.Call<IProcessExamService, List<ResultWorkOrders>>(s => s.ListNimsFromRangeNim(new DataFromRangeNim2 { date_range_nim = DateTime.Today, branch_range_nim = lab.branch, init_range_nim = 3043, end_range_nim = 3099 })));
        Assert.Equal("GLUCOSA", (await factory.Call<IProcessExamService, ListProfilesAndExams>(s => s.ListProfileAndExams(lab.order))).exams.Single().name);

        await factory.Call<IProcessExamService>(s => s.Authorized([lab.order], lab.user));
        // Authorizing the order puts its exam at status 10.
        Assert.Equal(10, (await Statuses(lab)).exam);

        await factory.Call<IProcessExamService>(s => s.RemoveValidation([new ListRemoveValidation { id_work_order_exam = lab.woe }], lab.order, lab.user));
        // Removing validation brings the exam to 3 and the order to 5.
        Assert.Equal((3, 5), await Statuses(lab));
        // The log column holds a JSON array of entries, and its last entry is the newest one.
        var log = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Kernel.Domain.DTO.Configuration.ExamsLogs.ExamLog>>((await factory.Data(db => db.WorkOrderExamLog.FirstAsync(x => x.id_work_order_exam == lab.woe))).logs!)!.Last();
        Assert.Equal((17, lab.exam), (log.id_estatus, log.id_exam)); // the removal is logged on the exam itself
        // Removal clears the value's validation date and the result's release date. The exam also
        // drops out of the order's profile listing.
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
        await factory.Call<IExamService>(s => s.ValidateAnalyte(release, lab.user));
        // The adult range's number and text alerts are deactivated, and a new 60-110 number alert
        // takes their place.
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
        // After removal, the value points at the range's only active number alert. Its text alerts
        // are null, because none remain active, and its validation fields are cleared.
        Assert.Equal((null, (int?)null, (int?)newer, (string?)null), (value.date_validation, value.id_user_validation, value.id_analyte_number_alert, value.ids_analyte_text_alerts));
        Assert.Equal(3, (await Statuses(lab)).exam);
    }

    private Task Validate(Lab lab) => factory.Call<IExamService>(s => s.ValidateAnalyte(new ReleaseExam { id_work_order_exam = lab.woe, id_exam = lab.exam, id_analyte = lab.analyte, sub_id = "" }, lab.user));

    [Fact]
    public async Task An_exams_analytes_and_the_alert_texts_of_the_orders_price_list_are_listed()
    {
        var lab = await Order("C5001");
        await factory.Data(async db =>
        {
            var analyte = await db.Analytes.Include(x => x.AnalyteNumber).SingleAsync(x => x.id_analyte == lab.analyte);
            // Setting id_type_analyte_alt to 4 and adding a profile link with alert texts for two
            // price lists makes the alert lookup return texts.
            analyte.id_type_analyte_alt = 4;
            analyte.ProfielAnalyte = new ProfileAnalyte { ProfileAnalyteAlertText = [new() { id_price = 7, alert_text = "Perfil 7" }, new() { id_price = 8, alert_text = "Perfil 8" }] };
            (await db.WorkOrder.FindAsync(lab.order))!.id_price = 7;
            await db.SaveChangesAsync();
            // A range of the analyte's number setup carries interpretative print data 2, with
            // alert texts per price list.
            var range = db.Row(new AnalyteRange { id_analyte_number = analyte.AnalyteNumber!.id_analyte_number, id_print_interpretative_data = 2 });
            db.AddRange(new AnalyteRangeAlertText { id_analyte_range = range.id_analyte_range, id_price = 7, alert_text = "Ayuno 7" }, new AnalyteRangeAlertText { id_analyte_range = range.id_analyte_range, id_price = 8, alert_text = "Ayuno 8" });
            return await db.SaveChangesAsync();
        });

        var listed = (await factory.Call<IExamService, List<AnalyesFromExamViewModel>>(s => s.GetAnalytes(lab.exam))).Single();
        Assert.Equal(("Glucosa", "Numerico", 3, 1, false), (listed.name, listed.name_type_analyte, listed.integers, listed.decimals, listed.replace));
        // The lookup returns one entry, with only the texts of the order's price list.
        var alert = (await factory.Call<IExamService, List<AnalyteTextAlertViewModel>>(s => s.GetAlertByAnalytes(lab.exam, lab.analyte, "120", lab.order, null))).Single();
        Assert.Equal(("Ayuno 7", "Perfil 7", 2), (alert.alert_text!.Single(), alert.alert_profile!.Single(), alert.id_print_interpretative_data));
        // An exam id that does not match the analyte yields nothing.
        Assert.Empty(await factory.Call<IExamService, List<AnalyteTextAlertViewModel>>(s => s.GetAlertByAnalytes(lab.exam + 1, lab.analyte, "120", lab.order, null)));
        var plain = await Order("C5002"); // an analyte with no profile link, on an order with a price
        await factory.Data(async db => { (await db.WorkOrder.FindAsync(plain.order))!.id_price = 7; return await db.SaveChangesAsync(); });
        // With no profile link, alert_profile is null rather than an empty list.
        Assert.Null((await factory.Call<IExamService, List<AnalyteTextAlertViewModel>>(s => s.GetAlertByAnalytes(plain.exam, plain.analyte, "120", plain.order, null))).Single().alert_profile);
    }

    [Fact]
    public async Task A_patients_values_are_charted_and_a_values_range_and_alerts_relinked()
    {
        var lab = await Order("C5101");
        await Capture(lab, "120.5");
        var patient = await factory.Data(async db => (await db.WorkOrder.FindAsync(lab.order))!.id_patient!.Value);

        var chart = await factory.Call<IExamService, CharthistoricAnalitValues>(s => s.historicAnalitValues(patient, lab.analyte));
        // Each capture date is formatted as day/month/year, and each series holds the captured
        // numbers.
        Assert.Equal([DateTime.Today.ToString("dd/MM/yyyy")], chart.Categories);
        Assert.Equal([120.5f], chart.Series!.Single().data);

        // zero keeps the stored alert; the range and the text alerts are replaced
        await factory.Call<IExamService>(s => s.UpdateHistoricInAnalyte(new UpdateHistoricInAnalyte { id_work_order_exam = lab.woe, id_analyte = lab.analyte, id_analyte_age_gender_range = lab.child, ids_analyte_text_alert = [5, 9] }));
        var value = (await Values(lab)).Single();
        // The posted ids 5 and 9 are stored as "[5, 9]".
        Assert.Equal((lab.child, lab.adult_alert, "[5, 9]"), (value.id_analyte_age_gender_range, value.id_analyte_number_alert, value.ids_analyte_text_alerts));
    }

    [Fact]
    public async Task Captured_values_are_read_back_for_the_capture_screen_and_the_mobile_capture()
    {
        var lab = await Order("C5201");
        await Capture(lab, "95");

        var edit = await factory.Call<IExamService, CaptureResultViewModel>(s => s.GetEditCaptura(new CaptureFromNimModel { nim = "C5201" }));
        var exam = edit.exams!.Single();
        // The screen reports the exam's name, the patient's gender, the release flag and the exam
        // method selected.
        Assert.Equal(("GLUCOSA", "FEMENINO", false, lab.exam_method), (exam.name, edit.patient!.name_gender, edit.is_released, exam.method_selected));
        Assert.Equal(95f, exam.analytes.Single().capture.number);
        // An unknown nim is reported as not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IExamService, CaptureResultViewModel>(s => s.GetEditCaptura(new CaptureFromNimModel { nim = "C5299" })));

        // the mobile capture: each exam of the order with its captured analytes, and the method of its app code
        var more = await Order("C5202") with { order = lab.order };
        await factory.Data(async db =>
        {
            (await db.WorkOrderExam.FindAsync(more.woe))!.id_work_order = lab.order;
            return await db.SaveChangesAsync();
        });
        await Capture(more, "96");
        await factory.Data(async db =>
        {
            foreach (var l in new[] { lab, more })
            {
                (await db.ExamMethods.FindAsync(l.exam_method))!.id_app_code_method = db.Row(new AppCodeMethod { id_method = l.method, is_active = true }).id_app_code_method;
            }
            return await db.SaveChangesAsync();
        });
        var mobile = (await factory.Call<IExamService, CaptureResultViewModel>(s => s.CaptureFromNim(new CaptureFromNimModel { id_work_order = lab.order }))).result!;
        Assert.Equal((lab.order, 2), (mobile.id_work_order, mobile.profiles.Count));
        Assert.Equal([(lab.woe, lab.analyte, "Enzimatico"), (more.woe, more.analyte, "Enzimatico")],
            mobile.profiles.Select(x => x.exams.Single().analytes.Single()).Select(x => (x.id_work_order_exam, x.id_analyte, x.exam_method)).OrderBy(x => x.id_work_order_exam)); // each exam once, in its own profile
        var unlogged = await Order("C5203"); // nothing captured yet, so the order has no log row
        // An order with no capture still comes back with its id.
        Assert.Equal(unlogged.order, (await factory.Call<IExamService, CaptureResultViewModel>(s => s.CaptureFromNim(new CaptureFromNimModel { id_work_order = unlogged.order }))).result!.id_work_order);
    }

    [Fact]
    public async Task An_imaging_result_is_stored_once_and_its_document_read_back()
    {
        var lab = await Order("C5301");
        Task<string> Document(int exam) => factory.Call<IExamService, string>(s => s.GetResultFileImagenology(exam, lab.woe));
        // An exam id with no matching order exam gives the admission message, and a matching one
        // with no file gives the result message.
        Assert.Equal("No se ha encontrado la admisión", (await Assert.ThrowsAsync<KernelNotFoundException>(() => Document(lab.exam + 1))).Message);
        Assert.Equal("No se ha capturado un resultado", (await Assert.ThrowsAsync<KernelNotFoundException>(() => Document(lab.exam))).Message);

        Task Save() => factory.Call<IExamService>(s => s.SaveCaptureResultsImagenology(new saveCaptureImagenology
        { id_work_order = lab.order, id_exam = lab.exam, capture = new FormFile(new MemoryStream("%PDF-1.4"u8.ToArray()), 0, 8, "capture", "rx.pdf") }, lab.user));
        await Save();
        var name = await Document(lab.exam);
        // The file is written under Storage/ExternalDocuments, relative to the working directory.
        var path = Path.Combine("Storage", "ExternalDocuments", name);
        try
        {
            // The stored name begins with a fixed prefix and the nim.
            Assert.StartsWith("imagenology-C5301-", name);
            Assert.Equal("%PDF-1.4", File.ReadAllText(path));
            await Save(); // a second upload replaces the document on the same record
            var stored = await factory.Data(db => db.WorkOrderExamImagenology.Where(x => x.WorkOrderExamResult.id_work_order_exam == lab.woe).ToListAsync());
            // After the second upload there is still a single record, now naming the newest
            // document and the uploading user.
            Assert.Equal((await Document(lab.exam), lab.user), (stored.Single().document, stored.Single().id_user_validation));
            Assert.NotEqual(name, stored.Single().document);
        }
        finally
        {
            // The finally block removes every file of this nim, so files written before a failing
            // assertion are deleted too.
            foreach (var file in Directory.GetFiles(Path.Combine("Storage", "ExternalDocuments"), "imagenology-C5301-*"))
                File.Delete(file);
        }
    }

    [Fact]
    public async Task An_order_is_released_by_section_and_falls_back_on_repetition()
    {
        var lab = await Order("C5401");
        await Capture(lab, "95");
        await Validate(lab);
        // The exam's section is what ReleaseWorkOrder filters on.
        var section = await factory.Data(async db => (await db.Exams.FindAsync(lab.exam))!.id_section);
        Task<DataReleaseWorkOrder> Release(int id_section) => factory.Call<IExamService, DataReleaseWorkOrder>(s => s.ReleaseWorkOrder(new ReleaseWorkOrder { id_work_order = lab.order, nim = "C5401", sections = [id_section] }, lab.user));

        // A section holding none of the order's exams releases nothing.
        var other = await Release(section + 1); // another section: nothing is released
        Assert.Equal((false, 0), (other.release, other.list_id_work_order_exams.Count));
        // The exam's method is cleared, and the release below still includes it.
        await factory.Data(async db => { (await db.WorkOrderExam.FindAsync(lab.woe))!.id_exam_method = null; return await db.SaveChangesAsync(); }); // an exam with no method is released too
        var released = await Release(section);
        Assert.Equal((true, lab.woe), (released.release, released.list_id_work_order_exams.Single()));
        Assert.NotNull((await factory.Data(db => db.WorkOrderExamResult.SingleAsync(x => x.id_work_order_exam == lab.woe))).release_date);
        // Releasing by section puts both the exam and the order at 6 and sets the result's release
        // date.
        Assert.Equal((6, 6), await Statuses(lab));

        // repetition: every exam repeated sends the order back to received; one released exam left keeps it in capture
        async Task<int> Repeat(params int[] statuses) => await factory.Data(async db =>
        {
            foreach (var status in statuses)
                db.Row(new WorkOrderExam { id_work_order = lab.order, id_exam = lab.exam, id_estatus_exam = status });
            (await db.WorkOrderExam.FindAsync(lab.woe))!.id_estatus_exam = 17;
            return await db.SaveChangesAsync();
        });
        await Repeat();
        await factory.Call<IExamService>(s => s.updatelogsworkorder(17, lab.order, lab.user));
        Assert.Equal(2, (await Statuses(lab)).order);
        await Repeat(6);
        await factory.Call<IExamService>(s => s.updatelogsworkorder(17, lab.order, lab.user));
        Assert.Equal(5, (await Statuses(lab)).order);
    }

    [Fact]
    public async Task An_exams_method_is_changed_or_reset_to_its_first_option()
    {
        var lab = await Order("C5501");
        await Capture(lab, "95");
        // Adds an active app code method and two further methods for the exam; only "Primero" is
        // first option and tied to the app code.
        var (other, first, app) = await factory.Data(db =>
        {
            var app = db.Row(new AppCodeMethod { id_method = lab.method, is_active = true });
            var other = db.Row(new ExamMethod { id_exam = lab.exam, id_method = lab.method, name = "Otro", code = "OT", is_active = true });
            var first = db.Row(new ExamMethod { id_exam = lab.exam, id_method = lab.method, name = "Primero", code = "PR", is_active = true, firstOption = true, id_app_code_method = app.id_app_code_method });
            return Task.FromResult((other.id_exam_method, first.id_exam_method, app.id_app_code_method));
        });
        // Returns the order exam's method, the result's method and the result's app code, in that
        // order.
        Task<(int?, int?, int?)> Methods() => factory.Data(async db =>
        {
            var result = await db.WorkOrderExamResult.Include(x => x.WorkOrderExam).SingleAsync(x => x.id_work_order_exam == lab.woe);
            return (result.WorkOrderExam.id_exam_method, result.id_exam_method, result.id_app_code_method);
        });

        await factory.Call<IExamService>(s => s.UpdateMethodExamWOWR(lab.woe, other));
        // UpdateMethodExamWOWR writes the new exam-method id into all three columns, the app code
        // column included.
        Assert.Equal((other, other, other), await Methods());
        await factory.Call<IExamService>(s => s.UpdateMethodExamWOWR(lab.woe, 999999)); // no such method: nothing changes
        Assert.Equal((other, other, other), await Methods());

        // UpdateMethodExam returns the first option's app code and sets the method columns to the
        // first option.
        Assert.Equal(app, await factory.Call<IExamService, int>(s => s.UpdateMethodExam(lab.woe)));
        Assert.Equal((first, first, app), await Methods());
        Assert.Empty(await Values(lab)); // the value captured under the old method is dropped
    }

    [Fact]
    public async Task An_exams_release_check_names_the_missing_setup()
    {
        var lab = await Order("C5601");
        var check = await factory.Call<IExamService, ValidReleaseExamModel>(s => s.ValidReleaseExam(lab.exam));
        // method, analyte, ranges and alerts are set up; production cost, sampling transport and indications are not
        Assert.Equal((true, true, true, false, false, false, false), (check.production_cost, check.exams_transports, check.valid_indications,
            check.valid_method_default, check.valid_analyte, check.valid_analyte_age_gender_range, check.valid_reference_values));
        // Exam 0 raises KeyNotFoundException rather than the kernel's not-found exception.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => factory.Call<IExamService, ValidReleaseExamModel>(s => s.ValidReleaseExam(0)));
    }

    [Fact]
    public async Task A_results_bacteria_are_listed_once_with_their_latest_quantity()
    {
        var lab = await Order("C5701");
        await Capture(lab, "95");
        var (result, bacterium) = await factory.Data(async db =>
        {
            var result = (await db.WorkOrderExamResult.SingleAsync(x => x.id_work_order_exam == lab.woe)).id_work_order_exam_result;
            var bacterium = db.Row(new Bacterium { bacterium = "E. coli", gram = "-", Morphology = new Morphology { morphology = "Bacilo" } }).id_mic_bacterium;
            // Two rows carry the same bacterium, and "1000 UFC" is saved last.
            foreach (var text in new[] { "Escasa cantidad", "1000 UFC" })
                db.Row(new WorkOrderExamAnalyte { id_work_order_exam_result = result, id_mic_bacterium = bacterium, text = text, id_user = lab.user });
            return (result, bacterium);
        });

        // each bacterium carries its own entry of the result's antibiogram list
        var antibiograms = $"[{{\"id_mic_bacterium\":{bacterium + 1},\"id_mic_antibiogram\":3}},{{\"id_mic_bacterium\":{bacterium},\"id_mic_antibiogram\":7}}]";
        var found = (await factory.Call<IExamService, List<BacteriumCapture>>(s => s.GetWorkOrderExamResultAsync(result, antibiograms))).Single();
        // The bacterium is listed once, with the last saved quantity in the number field, an empty
        // text field and no validation.
        Assert.Equal((bacterium, "E. coli", "1000 UFC", "", false), (found.id_mic_bacterium, found.name_bacterium, found.cantidad_numero, found.cantidad_texto, found.isValidate));
        // The antibiogram attached is the entry matching this bacterium, 7, not the first entry in
        // the list.
        Assert.Equal(7, Newtonsoft.Json.JsonConvert.DeserializeObject<AntibiogramModel>(found.antibiogram!)!.id_mic_antibiogram);
    }
}
