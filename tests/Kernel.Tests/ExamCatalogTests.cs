/*
 * Exercises the exam catalogue services through a shared KernelFactory fixture. Each test seeds
 * rows through the database helpers, calls services that the factory resolves, and checks both the
 * returned models and the stored rows. NewExam builds the section, specimen, provenance and
 * sampling item that ExamService.Create needs, so most tests start from an exam made by the
 * service itself. NewAppCodeMethod and NewBranch build the method-to-analyser chain and the
 * branch-to-commercial-line chain in the same way. Each test gives its rows its own code suffix,
 * so uniqueness checks and single-result assertions are not disturbed by rows that other tests
 * leave behind.
 */
using System.Text;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.AppCodes;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.InfoAnalytes;
using Kernel.Domain.DTO.Configuration.Selects;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Xunit;
using Ind = Kernel.Domain.DTO.Configuration.ExamIndications;
using Lab = Kernel.Domain.DTO.Configuration.ExternalLaboratories;
using LabTest = Kernel.Domain.DTO.Configuration.ExternalLaboratoryTests;
using Maq = Kernel.Domain.DTO.Configuration.ExamBranchesMaquila;
using Met = Kernel.Domain.DTO.Configuration.ExamMethods;
using Cost = Kernel.Domain.DTO.Configuration.ExamPriceCost;
using Tab = Kernel.Domain.DTO.Configuration.TabPrice;
using Acm = Kernel.Domain.DTO.Configuration.AppCodeMethods;

namespace Kernel.Tests;

/// <summary>The exam catalog, through the program's own services.</summary>
public class ExamCatalogTests : IClassFixture<KernelFactory>
{
    /// <summary>
    /// The one fixture instance gives the tests database access through Data and service calls
    /// through Call. xUnit shares it across every test in this class.
    /// </summary>
    private readonly KernelFactory factory;

    /// <summary>
    /// xUnit passes in the class fixture. There is no per-test setup beyond this.
    /// </summary>
    public ExamCatalogTests(KernelFactory factory) => this.factory = factory;

    /// <summary>
    /// Adds the entity and saves it in its own SaveChangesAsync, then returns the same instance.
    /// Keys the database generates on save, such as id_section, can then be read from it and passed
    /// to the next row. Because each call saves separately, a parent row must be added before the
    /// child row that needs its key.
    /// </summary>
    private Task<T> Add<T>(T entity) where T : class => factory.Data(async db => { db.Add(entity); await db.SaveChangesAsync(); return entity; });
    /// <summary>
    /// Shorthand for a call on IExamService that yields a result. Calls with no result use
    /// factory.Call&lt;IExamService&gt; directly.
    /// </summary>
    private Task<T> Exam<T>(Func<IExamService, Task<T>> call) => factory.Call(call);
    /// <summary>
    /// Returns the exception so the caller can also assert its Message. xUnit's ThrowsAsync demands
    /// this exact type, not a derived one.
    /// </summary>
    private static Task<KernelNotFoundException> NotFound(Func<Task> call) => Assert.ThrowsAsync<KernelNotFoundException>(call);
    private static Task<KernelConflictException> Conflict(Func<Task> call) => Assert.ThrowsAsync<KernelConflictException>(call);
    /// <summary>
    /// Builds an in-memory upload under the form field "csvFile". The length is the UTF-8 byte
    /// count, so text with accented letters is not cut short. The file name matters: in
    /// ExamIndications a ".txt" name is refused with a conflict.
    /// </summary>
    private static IFormFile Csv(string name, string text) => new FormFile(new MemoryStream(Encoding.UTF8.GetBytes(text)), 0, Encoding.UTF8.GetByteCount(text), "csvFile", name);

    /// <summary>An exam on a fresh section, specimen and provenance, made through ExamService.Create.</summary>
    private async Task<DetailViewModel> NewExam(string code, bool referenced = false)
    {
        // The section name carries the code so that each exam gets its own section. Tests assert
        // this name as stored, "QUIMICA glu", in its mixed case.
        var section = await Add(new Section { name = "QUIMICA " + code, abbreviation = "QC", enable_reception = true });
        var specimen = await Add(new Specimen { name = "SUERO", abbreviation = "SU" });
        var provenance = await Add(new SpecimenProvenance { name = "VENOSA", abbreviation = "VE" });
        // The sampling item's id is sent as the exam's only transport. GetExam later shows it as a
        // label made from the item's name.
        var item = await Add(new SamplingItem { name = "TUBO ROJO " + code });
        // The exam is made through the service and not with Add, so Create's own checks and text
        // handling apply. A second call with the same code is refused (see ExamRules).
        return await Exam(s => s.Create(new CreateViewModel
        {
            id_section = section.id_section, id_specimen = specimen.id_specimen, id_specimen_provenance = provenance.id_specimen_provenance,
            code = code, alias = "alias " + code, name = "glucosa " + code, abbreviation = code, cost = 12.5m, is_simple = true,
            is_referenced = referenced, list_prices = new(), list_transports = new() { new() { id_transport = item.id_sampling_item } }
        }));
    }

    /// <summary>
    /// Walks one exam through creation, reads, lists, linked simple exams, update, CreateOrUpdate
    /// in both modes, and delete.
    /// </summary>
    [Fact]
    public async Task Exams()
    {
        // Marked referenced so that ListReferenceExams below includes it.
        var exam = await NewExam("glu", referenced: true);
        // Create stores the name upper case, and name_code joins it with the code in brackets:
        // "glucosa glu" and "glu" give "GLUCOSA GLU (GLU)".
        Assert.Equal("GLUCOSA GLU (GLU)", exam.name_code);
        var read = await Exam(s => s.GetExam(exam.id_exam));
        // The section name keeps its stored case, and the only transport is labelled with the
        // sampling item's name, "TUBO ROJO glu".
        Assert.Equal(("QUIMICA glu", "TUBO ROJO glu"), (read.name_section, Assert.Single(read.select_transports).label));
        // Without the strict flag, a missing id gives back an empty model with id_exam 0 instead
        // of throwing. Compare GetExam(-1, true) in ExamRules.
        Assert.Equal(0, (await Exam(s => s.GetExam(-1))).id_exam);
        // A new exam has not been through UpdateCompleteExam, so Get reports this message, which
        // holds the upper-case name.
        Assert.Equal("No se ha concluido el proceso de configuración del examen seleccionado: GLUCOSA GLU", (await Exam(s => s.Get(exam.id_exam))).validation);

        // The search text matches the section name "QUIMICA glu" in a different case, and only
        // this exam's section carries that name.
        var page = await Exam(s => s.List(new IPaginationUtility { EnablePagination = true }, search: "quimica glu"));
        Assert.Equal(exam.id_exam, Assert.Single(page.results).id_exam);
        Assert.Contains(await Exam(s => s.ListDetail()), x => x.id_exam == exam.id_exam);
        Assert.Contains(await Exam(s => s.ListReferenceExams()), x => x.id_exam == exam.id_exam);
        // The referenced-test component is the upper-case code followed by the name, "GLU GLUCOSA
        // GLU", and the search text is given in lower case.
        Assert.Equal("GLU GLUCOSA GLU", Assert.Single(await Exam(s => s.GetReferencedTest("glucosa glu"))).component);
        // One exam is returned because NewExam made this section for this exam alone.
        Assert.Single(await Exam(s => s.GetExamSections(read.id_section)));

        var simple = await NewExam("hb");
        // The link row is added straight to the database, since no service call in this test
        // creates it.
        await Add(new ExamSimpleExam { id_exam = exam.id_exam, id_simple_exam = simple.id_exam });
        Assert.Equal(simple.id_exam, Assert.Single(await Exam(s => s.ListSimpleExams(exam.id_exam))).id_exam);

        await Add(new ReferenceType { name = "INTERNA" });
        // The reference types come back as a keyed collection, and the new name shows among its
        // Values.
        Assert.Contains("INTERNA", (await Exam(s => s.GetReferencesTypes())).Values);

        // Update keeps the text as sent and replaces the sampling items
        await factory.Call<IExamService>(s => s.Update(new UpdateViewModel
        {
            id_exam = exam.id_exam, id_section = read.id_section, id_specimen = read.id_specimen, id_specimen_provenance = read.id_specimen_provenance,
            code = "glu", alias = "g", name = "Glucosa", abbreviation = "glu", select_transports = new()
        }));
        read = await Exam(s => s.GetExam(exam.id_exam));
        // Unlike Create, which turned "glucosa glu" into upper case, the name here reads back
        // exactly as "Glucosa". The empty transport list left no sampling items.
        Assert.Equal(("Glucosa", 0), (read.name, read.select_transports.Count));

        // CreateOrUpdate: id 0 creates through Create's checks, any other id updates
        var made = await Exam(s => s.CreateOrUpdate(new ExamViewModel
        {
            id_section = read.id_section, id_specimen = read.id_specimen, id_specimen_provenance = read.id_specimen_provenance,
            code = "col", alias = "col", name = "colesterol", abbreviation = "col", select_transports = new()
        }));
        // Id 0 took the create path, and the flag reports it.
        Assert.True(made.created);
        // Going through Create upper-cased "colesterol".
        Assert.Equal("COLESTEROL", made.data.name);
        // The detail model read earlier is reused for the second call. Pointing id_exam at the new
        // exam sends the call down the update path, and the code is set to that exam's own code.
        read.name = "Colesterol total"; read.id_exam = made.data.id_exam; read.code = "COL"; read.select_transports = new();
        var updated = await Exam(s => s.CreateOrUpdate(read));
        // The update path reports created false and keeps the mixed-case name as sent.
        Assert.Equal((false, "Colesterol total"), (updated.created, updated.data.name));

        await factory.Call<IExamService>(s => s.Delete(made.data.id_exam));
        // The second delete of the same id finds nothing and throws NotFound.
        await NotFound(() => factory.Call<IExamService>(s => s.Delete(made.data.id_exam)));
    }

    /// <summary>Create's and Update's name and code checks; GetExam/Get strict; ExamValidation's steps.</summary>
    [Fact]
    public async Task ExamRules()
    {
        // This exam supplies the name and code that the checks below collide with.
        var exam = await NewExam("tsh");
        // A second exam with the same code and name is refused at Create.
        await Conflict(() => NewExam("tsh"));
        var other = await NewExam("t4");
        var read = await Exam(s => s.GetExam(other.id_exam));
        // A local helper that sends an update of the second exam with just the code and name
        // changed, so each assertion below tests one collision.
        Task Update(string code, string name) => factory.Call<IExamService>(s => s.Update(new UpdateViewModel
        {
            id_exam = other.id_exam, id_section = read.id_section, id_specimen = read.id_specimen, id_specimen_provenance = read.id_specimen_provenance,
            code = code, name = name, alias = "a", abbreviation = "a", select_transports = new()
        }));
        // "Glucosa TSH" collides with the stored "GLUCOSA TSH", so the name comparison ignores
        // case.
        Assert.Equal("Ya existe un examen con el mismo nombre", (await Conflict(() => Update("T4", "Glucosa TSH"))).Message);
        // This code belongs to another exam, which gives the code-specific message.
        Assert.Equal("El código ya existe en otro examen", (await Conflict(() => Update("TSH", "otro"))).Message);
        await Add(new Profile { code = "PERF", name = "PERFIL" });
        // Profile codes are checked too: "perf" collides with the profile's "PERF" despite the
        // case difference.
        Assert.Equal("El código ya existe en otro perfil", (await Conflict(() => Update("perf", "otro"))).Message);
        // An unknown id fails with NotFound, even though the rest of the model is empty.
        await NotFound(() => factory.Call<IExamService>(s => s.Update(new UpdateViewModel { id_exam = -1 })));
        // With the strict flag set, a missing id throws instead of returning the empty model seen
        // in Exams.
        await NotFound(() => Exam(s => s.GetExam(-1, true)));
        // This exam exists, yet strict Get throws NotFound. At this point it has not been through
        // UpdateCompleteExam.
        await NotFound(() => Exam(s => s.Get(exam.id_exam, true)));

        // A missing exam gives a message string rather than an exception.
        Assert.Equal("El Examen Solicitado no Existe", await Exam(s => s.ExamValidation(-1)));
        await factory.Call<IExamService>(s => s.UpdateCompleteExam(exam.id_exam));
        // For a missing id this call throws KeyNotFoundException, not the kernel's NotFound type.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => factory.Call<IExamService>(s => s.UpdateCompleteExam(-1)));
        // Null means validation passed. Before this point the exam was not yet marked complete.
        Assert.Null(await Exam(s => s.ExamValidation(exam.id_exam)));
        var line = await Add(new CommercialLine { short_name = "LAB", long_name = "LABORATORIO", rfc = "XAXX010101000", theme_color = "#fff" });
        // Once a commercial line is named, validation also requires a sale price under that line.
        Assert.Equal("El Exámen GLUCOSA TSH no cuenta con un Precio de Venta", await Exam(s => s.ExamValidation(exam.id_exam, line.id_commercial_line)));
        var rate = await Add(new Rate { name = "PUBLICO", id_commercial_line = line.id_commercial_line });
        // A price on one of the line's rates, dated one day back so that it has started before the
        // check, satisfies the sale-price step.
        await Add(new Price { id_exam = exam.id_exam, id_rate = rate.id_rate, price = 100, from = DateTime.Now.AddDays(-1) });
        Assert.Null(await Exam(s => s.ExamValidation(exam.id_exam, line.id_commercial_line)));

        // the default external laboratory must be one that runs the exam
        await NotFound(() => factory.Call<IExamService>(s => s.UpdateDefaultExternalLaboratory(exam.id_exam, -1)));
    }

    /// <summary>ValidateExam stamps each analyte's newest value and marks the exam validated (4); the order is validated once ValidateProfile validates the rest.</summary>
    [Fact]
    public async Task Validation()
    {
        var exam = await NewExam("val");
        // Seeds a work order with the same exam ordered twice, once inside a profile and once on
        // its own, each with two values of one analyte.
        var (user, order, loose, wop) = await factory.Data(db =>
        {
            // Statuses 1 and 4 are inserted only when Find does not return them, so an existing
            // row with that key is left alone.
            foreach (var id in new[] { 1, 4 })
                if (db.Status.Find(id) == null) db.Row(new Status { id_estatus = id, name = "S" + id });
            var method = db.Row(new ExamMethod { id_exam = exam.id_exam, name = "M", code = "M" });
            var analyte = db.Row(new Analyte { id_exam = exam.id_exam, name = "Valor" });
            // The order starts at status 1, and the assertions below watch it move to 4.
            var order = db.Row(new WorkOrder { nim = "V0001", id_estatus_order = 1 });
            // The profile is created together with the work order profile that refers to it.
            var wop = db.Row(new WorkOrderProfile { id_work_order = order.id_work_order, profile = new Profile { code = "PV", name = "PV" } });
            // Each call adds one work order exam, its result, and two analyte values, numbered 1
            // and 2, in that order. A null profile leaves the exam outside any profile. It returns
            // the new work order exam's id.
            int Ordered(int? profile)
            {
                var woe = db.Row(new WorkOrderExam { id_work_order = order.id_work_order, id_exam = exam.id_exam, id_exam_method = method.id_exam_method, id_work_order_profile = profile });
                var result = db.Row(new WorkOrderExamResult { id_exam = exam.id_exam, id_work_order_exam = woe.id_work_order_exam });
                foreach (var n in new float[] { 1, 2 })
                    db.Row(new WorkOrderExamAnalyte { id_work_order_exam_result = result.id_work_order_exam_result, id_analyte = analyte.id_analyte, number = n });
                return woe.id_work_order_exam;
            }
            // The first ordered exam sits inside the profile.
            Ordered(wop.id_work_order_profile);
            // The second, loose, call runs inside the tuple, after the profile one.
            return Task.FromResult((order.id_user, order.id_work_order, Ordered(null), wop));
        });
        // Reads the exam's status, the order's status, and one character per analyte value in
        // insertion order: "v" if date_validation is set, "-" if not. For example, "-v" means only
        // the second value was stamped.
        Task<(int?, int, string)> State(int woe) => factory.Data(db => Task.FromResult((db.WorkOrderExam.Find(woe)!.id_estatus_exam, db.WorkOrder.Find(order)!.id_estatus_order,
            string.Concat(db.WorkOrderExamAnalyte.Where(x => x.WorkOrderExamResult!.id_work_order_exam == woe).OrderBy(x => x.id_work_order_exam_analyte).Select(x => x.date_validation != null ? "v" : "-")))));
        await factory.Call<IExamService>(s => s.ValidateExam(new() { id_exam = exam.id_exam, id_work_order_exam = loose }, user));
        // The loose exam is at status 4 with "-v", but the order stays at 1 because the exam
        // inside the profile is not validated yet.
        Assert.Equal(((int?)4, 1, "-v"), await State(loose));
        // ValidateProfile reuses the same view model: id_exam carries the profile id and
        // id_work_order_exam carries the work order profile id.
        await factory.Call<IExamService>(s => s.ValidateProfile(new() { id_exam = wop.id_profile, id_work_order_exam = wop.id_work_order_profile }, user));
        // There is one exam in this work order profile, so Single finds it.
        var inProfile = await factory.Data(db => Task.FromResult(db.WorkOrderExam.Single(x => x.id_work_order_profile == wop.id_work_order_profile).id_work_order_exam));
        // With both exams validated, the order has moved to status 4.
        Assert.Equal(((int?)4, 4, "-v"), await State(inProfile));
    }

    [Fact]
    public async Task ExamUploads()
    {
        // The exam code "urea" is used both as a section suffix and as the code in the indication
        // CSV below.
        var exam = await NewExam("urea");
        // new exams take specimen 3 and provenance 1
        while ((await Add(new Specimen { name = "S" })).id_specimen < 3) { }
        // exams by CSV: code, abbreviation, name, LOCAL/other, price, section, days, complejo/other; sections found or made by name
        await factory.Call<IExamService>(s => s.UploadFile(new UploadCsv { csvFile = Csv("exams.csv", "code,abb,name,local,price,section,days,type\nCREA,CR,Creatinina,LOCAL,,Quimica urea,1,complejo\nALB,AL,Albumina,EXTERNO,,Inmunologia,2,simple\n") }));
        // Reads back the two uploaded exams, ordered by code, with their section names.
        var exams = await factory.Data(db => Task.FromResult(db.Exams.Where(e => e.code == "CREA" || e.code == "ALB").OrderBy(e => e.code).Select(e => new { e.code, e.is_simple, e.is_referenced, name = e.Section!.name! }).ToList()));
        // EXTERNO plus simple gives simple and referenced, and the new section is stored upper
        // case as "INMUNOLOGIA". LOCAL plus complejo gives neither, and "Quimica urea" found the
        // existing "QUIMICA urea", keeping its stored case.
        Assert.Equal(new[] { ("ALB", true, true, "INMUNOLOGIA"), ("CREA", false, false, "QUIMICA urea") }, exams.Select(e => (e.code, e.is_simple, e.is_referenced, e.name)));

        // indications by CSV (code, indication), then set by list, listed and removed one by one
        await factory.Call<IExamService>(s => s.UploadFileExamIndications(new UploadCsv { csvFile = Csv("ind.csv", "code,indication\nurea,ayuno de 8 horas\nurea,Ayuno de 8 horas\n") }));
        // The two rows left one indication, so case-only duplicates collapse into one.
        var fasting = Assert.Single(await Exam(s => s.ListIndicationsByExam(exam.id_exam)));
        Assert.Equal("AYUNO DE 8 HORAS", fasting.indication);
        var water = await Add(new ExamIndication { indication = "BEBER AGUA" });
        await factory.Call<IExamService>(s => s.CreateOrUpdateExamIndications(new CreateIndicationExamViewModel { id_exam = exam.id_exam, ListIndications = new() { new() { id_exam_indication = water.id_exam_indication } } }));
        // Sending a list with just the water indication left only that one, and the fasting
        // indication from the CSV is gone.
        Assert.Equal("BEBER AGUA", Assert.Single(await Exam(s => s.ListIndicationsByExam(exam.id_exam))).indication);
        await factory.Call<IExamService>(s => s.DeleteIndicationByExam(exam.id_exam, water.id_exam_indication));
        Assert.Empty(await Exam(s => s.ListIndicationsByExam(exam.id_exam)));
        // Deleting the same pair a second time throws NotFound.
        await NotFound(() => factory.Call<IExamService>(s => s.DeleteIndicationByExam(exam.id_exam, water.id_exam_indication)));
    }

    [Fact]
    public async Task ExamIndications()
    {
        // The indication is created from lower-case text.
        await factory.Call<IExamIndicationService>(s => s.Create(new Ind.CreateViewModel { indication = "sin maquillaje" }));
        // The search with lower-case text finds the row. Its id comes back as a string in
        // id_component, so it is parsed before use.
        var row = Assert.Single(await factory.Call<IExamIndicationService, List<Ind.SearchIndicationsViewModel>>(s => s.ListIndications("maquillaje")));
        var id = int.Parse(row.id_component);
        Assert.Equal("SIN MAQUILLAJE", (await factory.Call<IExamIndicationService, Ind.FindById>(s => s.FindIndication(id))).indication);
        // A second indication that the update below collides with.
        await factory.Call<IExamIndicationService>(s => s.Create(new Ind.CreateViewModel { indication = "orina" }));
        // the stored text and the new text are compared upper case
        await Conflict(() => factory.Call<IExamIndicationService>(s => s.Update(new Ind.UpdateViewModel { id_exam_indication = id, indication = "orina" })));
        // An unknown id throws NotFound.
        await NotFound(() => factory.Call<IExamIndicationService>(s => s.Update(new Ind.UpdateViewModel { id_exam_indication = -1, indication = "x" })));
        // A text that collides with nothing is accepted and, as the next check shows, stored upper
        // case.
        await factory.Call<IExamIndicationService>(s => s.Update(new Ind.UpdateViewModel { id_exam_indication = id, indication = "Sin crema" }));
        Assert.Contains(await factory.Call<IExamIndicationService, List<Ind.ExamIndicationViewModel>>(s => s.ListExamIndications()), x => x.id_exam_indication == id && x.indication == "SIN CREMA");

        // CSV CodigoExamen,Indicacion replaces each listed exam's indications
        var exam = await NewExam("vdrl");
        // The lower-case exam code "vdrl" is matched by the CSV's "VDRL".
        await factory.Call<IExamIndicationService>(s => s.MassiveUpdtae(Csv("masivo.csv", "CodigoExamen,Indicacion\nVDRL,ayuno\nVDRL,Orina\n")));
        // The list is sorted before comparing, so the check does not depend on stored order. Both
        // CSV texts were upper-cased.
        Assert.Equal(new[] { "AYUNO", "ORINA" }, (await Exam(s => s.ListIndicationsByExam(exam.id_exam))).Select(x => x.indication).OrderBy(x => x));
        // A non-CSV file name is refused with a conflict.
        await Conflict(() => factory.Call<IExamIndicationService>(s => s.MassiveUpdtae(Csv("masivo.txt", "x"))));
        // A null file throws NotFound rather than failing on null.
        await NotFound(() => factory.Call<IExamIndicationService>(s => s.MassiveUpdtae(null!)));

        await factory.Call<IExamIndicationService>(s => s.Delete(id));
        // Once deleted, the indication can no longer be found.
        await NotFound(() => factory.Call<IExamIndicationService>(s => s.FindIndication(id)));
    }

    /// <summary>A method, an app code on a machine model, and the link between them.</summary>
    private async Task<(Method method, MachineModel model, AppCode code, AppCodeMethod link, InfoAnalyte info)> NewAppCodeMethod(string code)
    {
        // Builds a method, a brand, a machine model of that brand, an info analyte, an app code
        // tying the brand, model and info analyte together, and an active link from the app code
        // to the method. Every name and code carries the suffix, so several chains can exist side
        // by side.
        var method = await Add(new Method { name = "ENZIMATICO " + code, code = "ENZ" + code });
        var brand = await Add(new Brand { name = "ROCHE", status = true });
        var model = await Add(new MachineModel { brand = "ROCHE", model = "COBAS " + code, status = true, id_brand = brand.id_brand });
        // The info analyte's code is "GLU" plus the suffix. AppCodes asserts this code and the
        // name in its display format.
        var info = await Add(new InfoAnalyte { name = "GLUCOSA " + code, code = "GLU" + code, app_code = "G" + code, is_analyte = true });
        var appCode = await Add(new AppCode { code = "A" + code, convertion_factor = "1", id_brand = brand.id_brand, id_machine_model = model.id_machine_model, id_info_analyte = info.id_info_analyte });
        var link = await Add(new AppCodeMethod { id_app_code = appCode.id_app_code, id_method = method.id_method, is_active = true });
        return (method, model, appCode, link, info);
    }

    [Fact]
    public async Task ExamMethods()
    {
        // The exam that all the methods below belong to, with its own analyser chain.
        var exam = await NewExam("ldh");
        var (method, model, _, link, info) = await NewAppCodeMethod("ldh");
        // Shorthand for calls on IExamMethodService that yield a result.
        Task<T> Methods<T>(Func<IExamMethodService, Task<T>> call) => factory.Call(call);
        // the first method of an exam is its default
        var first = await Methods(s => s.Create(new Met.CreateViewModel { id_exam = exam.id_exam, id_method = new() { value = method.id_method }, id_machine_models = new() { new() { value = model.id_machine_model } } }));
        // The second method gets no machine models, unlike the first.
        var second = await Methods(s => s.Create(new Met.CreateViewModel { id_exam = exam.id_exam, id_method = new() { value = method.id_method }, id_machine_models = new() }));
        var methods = await Methods(s => s.MethodsFromExam(exam.id_exam));
        // Ordered by id, only the first method created carries firstOption.
        Assert.Equal(new[] { true, false }, methods.OrderBy(m => m.id_exam_method).Select(m => m.firstOption));
        // The machine model shows as brand and model joined by an arrow.
        Assert.Equal("ROCHE → COBAS ldh", Assert.Single(methods.Single(m => m.id_exam_method == first.id_exam_method).id_machine_models).name);
        // methods offered: a simple exam's from its analytes' app codes on active machines, another's its own
        await Add(new Analyte { id_exam = exam.id_exam, name = "LDH", id_info_analyte = info.id_info_analyte });
        // With the simple flag, the list comes from the analytes' app codes, so id_exam_method
        // here carries the app code method's id and name_machine carries the model.
        Assert.Equal((link.id_app_code_method, "COBAS ldh"), Assert.Single(await Exam(s => s.GetExamsAnalytesMethods(exam.id_exam, true))) is var m ? (m.id_exam_method, m.name_machine) : default);
        // Without the flag, the exam's own two methods are listed, sorted here so order does not
        // matter.
        Assert.Equal(new[] { first.id_exam_method, second.id_exam_method }, (await Exam(s => s.GetExamsAnalytesMethods(exam.id_exam, false))).Select(m => m.id_exam_method).Order());
        await factory.Call<IExamMethodService>(s => s.ChangeDefaultMethod(second.id_exam_method));
        // After the change, exactly one method has firstOption, and it is the second.
        Assert.True((await Methods(s => s.MethodsFromExam(exam.id_exam))).Single(m => m.firstOption).id_exam_method == second.id_exam_method);
        await factory.Call<IExamMethodService>(s => s.Update(new Met.UpdateViewModel { id_exam_method = second.id_exam_method, id_exam = exam.id_exam, name = "COLORIMETRICO", code = "COL", id_machine_models = new() { new() { value = model.id_machine_model } } }));
        var updated = (await Methods(s => s.MethodsFromExam(exam.id_exam))).Single(m => m.id_exam_method == second.id_exam_method);
        // The update replaced the name and gave the second method the machine model.
        Assert.Equal(("COLORIMETRICO", "ROCHE → COBAS ldh"), (updated.name, Assert.Single(updated.id_machine_models).name));
        // An unknown method id throws NotFound.
        await NotFound(() => factory.Call<IExamMethodService>(s => s.Update(new Met.UpdateViewModel { id_exam_method = -1 })));

        // a method from an analyser's app code becomes the exam's default method
        var added = await Methods(s => s.AddExamMethodMachine(new Met.AppCodeMethodView { id_exam = exam.id_exam, id_app_code_method = link.id_app_code_method }));
        // The method name is followed by its code in brackets.
        Assert.Equal("ENZIMATICO ldh[ENZldh]", added.name_method);
        // The exam records the app code method as its default.
        Assert.Equal(link.id_app_code_method, (await factory.Data(db => db.Exams.FindAsync(exam.id_exam).AsTask()))!.id_app_code_method_default);
        // Only one of the exam's methods now has firstOption, the one linked to this app code
        // method. The first and second methods no longer do.
        Assert.Equal(link.id_app_code_method, Assert.Single(await factory.Data(db => Task.FromResult(db.ExamMethods.Where(x => x.id_exam == exam.id_exam && x.firstOption).ToList()))).id_app_code_method);
        // Picking the same app code method again goes through the update call.
        var again = await Methods(s => s.UpdateExamMethodMachine(new Met.AppCodeMethodView { id_exam = exam.id_exam, id_app_code_method = link.id_app_code_method }));
        // Here the name comes back without the bracketed code.
        Assert.Equal("ENZIMATICO ldh", again.name_method);
        // AddMethodExam links the exam methods of an app code method to its analyser's machine model, once
        var unlinked = await Add(new ExamMethod { id_exam = exam.id_exam, name = "SIN EQUIPO", code = "SE", id_app_code_method = link.id_app_code_method, is_active = true });
        // Reads the machine model ids linked to that method.
        Task<List<int>> Links() => factory.Data(db => Task.FromResult(db.ExamMethodMachineModels.Where(x => x.id_exam_method == unlinked.id_exam_method).Select(x => x.id_machine_model).ToList()));
        await factory.Call<IExamMethodService>(s => s.AddMethodExam(link.id_app_code_method));
        // The second call adds no second link.
        await factory.Call<IExamMethodService>(s => s.AddMethodExam(link.id_app_code_method));
        // Exactly one link exists, and it is to the app code's machine model.
        Assert.Equal(model.id_machine_model, Assert.Single(await Links()));

        // deleting retires the method
        await factory.Call<IExamMethodService>(s => s.Delete(first.id_exam_method));
        // After Delete, the method is left out of the method list.
        Assert.DoesNotContain(await Methods(s => s.List()), m => m.id_exam_method == first.id_exam_method);
        // An unknown id throws NotFound.
        await NotFound(() => factory.Call<IExamMethodService>(s => s.Delete(-1)));
        Assert.Contains(await factory.Call<IAppCodeMethodService, List<Acm.AppCodeMethodView>>(s => s.ListFromExam(exam.id_exam)), m => m.id_method == second.id_exam_method);
        // the analyser's method picked again once retired: the exam still takes it as default
        await factory.Data(db => { foreach (var m in db.ExamMethods.Where(x => x.id_exam == exam.id_exam)) m.is_active = false; return db.SaveChangesAsync(); });
        await Methods(s => s.UpdateExamMethodMachine(new Met.AppCodeMethodView { id_exam = exam.id_exam, id_app_code_method = link.id_app_code_method }));
        Assert.Equal(link.id_app_code_method, (await factory.Data(db => db.Exams.FindAsync(exam.id_exam).AsTask()))!.id_app_code_method_default);
    }

    [Fact]
    public async Task InfoAnalytes()
    {
        Task<T> Info<T>(Func<IInfoAnalyteCharacteristicService, Task<T>> call) => factory.Call(call);
        // The analyte code "NA" is the one that the characteristic below collides with.
        await factory.Call<IInfoAnalyteCharacteristicService>(s => s.CreateAnalyte(new CreateUpdateAnalyteViewModel { name = "Sodio", code = "NA", is_interfaced = true }));
        // Characteristic codes are checked against analyte codes: "na" collides with "NA",
        // whatever the case.
        await Conflict(() => factory.Call<IInfoAnalyteCharacteristicService>(s => s.CreateCharacteristic(new CreateUpdateCharacteristicViewModel { name = "x", code = "na" })));
        await factory.Call<IInfoAnalyteCharacteristicService>(s => s.CreateCharacteristic(new CreateUpdateCharacteristicViewModel { name = "Color", code = "COLOR" }));
        var sodium = Assert.Single(await Info(s => s.ListAnalytes()), x => x.code == "NA");
        var color = Assert.Single(await Info(s => s.ListCharacteristics()), x => x.code == "COLOR");

        // an update in use asks first; valid_updated applies it
        var exam = await NewExam("elec");
        // An exam analyte that uses the sodium info analyte, which puts it in use.
        await Add(new Analyte { id_exam = exam.id_exam, name = "Sodio", id_info_analyte = sodium.id_info_analyte });
        var model = new CreateUpdateAnalyteViewModel { id_info_analyte = sodium.id_info_analyte, name = "Sodio serico", code = "NA+" };
        // Because an exam uses the analyte, the first call returns valid_action true with a
        // message instead of applying the change.
        Assert.Equal((true, "El analito ya se encuentra asignado a un examen"), ((await Info(s => s.UpdateAnalyte(model))) is var r ? (r.valid_action, r.message) : default));
        // Passing true applies the update that was held back.
        await Info(s => s.UpdateAnalyte(model, true));
        // The change reached the exam's analyte, which now carries the new name.
        Assert.Equal("Sodio serico", Assert.Single(await factory.Data(db => Task.FromResult(db.Analytes.Where(a => a.id_exam == exam.id_exam).ToList()))).name);
        // The characteristic cannot take "na+", because it collides with the analyte's new code
        // "NA+".
        await Conflict(() => Info(s => s.UpdateCharacteristic(new CreateUpdateCharacteristicViewModel { id_info_analyte = color.id_info_analyte, code = "na+" })));
        // An update that collides with nothing returns an empty message.
        Assert.Equal("", (await Info(s => s.UpdateCharacteristic(new CreateUpdateCharacteristicViewModel { id_info_analyte = color.id_info_analyte, name = "Color", code = "COL" }))).message);

        // analytes an exam's methods and machines can report
        var (method, machine, _, _, info) = await NewAppCodeMethod("elec");
        // A second chain whose info analyte must not show up for this exam.
        await NewAppCodeMethod("uro");
        // A method of the exam with no machine model, linked to the elec chain's method.
        await factory.Call<IExamMethodService, Met.ResultCreateExamMethodViewModel>(s => s.Create(new Met.CreateViewModel { id_exam = exam.id_exam, id_method = new() { value = method.id_method }, id_machine_models = new() }));
        // Only the elec chain's info analyte is found through the exam's method.
        Assert.Equal(new[] { info.id_info_analyte }, (await Info(s => s.ListFromExamMethods(exam.id_exam))).Select(x => x.id_info_analyte));
        // a method with no machine link adds no machine
        Assert.Empty(await Info(s => s.ListFromExam(exam.id_exam)));
        await factory.Call<IExamMethodService, Met.ResultCreateExamMethodViewModel>(s => s.Create(new Met.CreateViewModel { id_exam = exam.id_exam, id_method = new() { value = method.id_method }, id_machine_models = new() { new() { value = machine.id_machine_model } } }));
        // Once a method links the exam to the chain's machine model, the machine's info analyte is
        // listed.
        Assert.Equal(info.id_info_analyte, Assert.Single(await Info(s => s.ListFromExam(exam.id_exam))).id_info_analyte);

        await factory.Call<IInfoAnalyteCharacteristicService>(s => s.Delete(color.id_info_analyte));
        // A second delete of the same characteristic gives a conflict, not NotFound.
        await Conflict(() => factory.Call<IInfoAnalyteCharacteristicService>(s => s.Delete(color.id_info_analyte)));
    }

    [Fact]
    public async Task AppCodes()
    {
        // The chain's own app code is "Ak". The codes below are added on the same machine model
        // and info analyte.
        var (method, model, code, _, info) = await NewAppCodeMethod("k");
        // A second method, used to replace the first in the update.
        var other = await Add(new Method { name = "ISE", code = "ISE" });
        Task<T> Codes<T>(Func<IAppCodeService, Task<T>> call) => factory.Call(call);
        // One view is reused for Create, the duplicate Create, and Update.
        var view = new AppCodeView { id_brand = code.id_brand, id_machine_model = model.id_machine_model, id_info_analyte = info.id_info_analyte, code = "K1", convertion_factor = "1", methods = new() { new() { id_method = method.id_method } } };
        await factory.Call<IAppCodeService>(s => s.Create(view));
        // The same code on the same machine model is refused with this message.
        Assert.Equal("El app code no se puede repetir con este equipo", (await Conflict(() => factory.Call<IAppCodeService>(s => s.Create(view)))).Message);
        var row = Assert.Single(await Codes(s => s.ListAnalytes()), x => x.code == "K1");
        // The listed code carries the one method it was created with.
        Assert.Equal(method.id_method, Assert.Single(row.methods).id_method);

        // methods left out of an update are deactivated
        view.id_app_code = row.id_app_code; view.methods = new() { new() { id_method = other.id_method } };
        // The view now has the saved id and only the other method.
        await factory.Call<IAppCodeService>(s => s.Update(view));
        // Only the other method is listed for the code afterwards.
        Assert.Equal(other.id_method, Assert.Single(Assert.Single(await Codes(s => s.ListAnalytes()), x => x.code == "K1").methods).id_method);
        // The code is renamed to "K2", which the lookups below use.
        await factory.Call<IAppCodeService>(s => s.UpdateCodeApp(new UpdateAppCodeView { id_app_code = row.id_app_code, id_machine_model = model.id_machine_model, app_code = "K2" }));
        // "ak" collides with the chain's existing "Ak" on the same model, whatever the case.
        await Conflict(() => factory.Call<IAppCodeService>(s => s.UpdateCodeApp(new UpdateAppCodeView { id_app_code = row.id_app_code, id_machine_model = model.id_machine_model, app_code = "ak" })));

        // the exams whose analytes an analyser code reports
        var exam = await NewExam("pot");
        // The exam analyte on the chain's info analyte, with its type created along with it.
        await Add(new Analyte { id_exam = exam.id_exam, name = "Potasio", code = "K", id_info_analyte = info.id_info_analyte, TypeAnalyte = new TypeAnalyte { name = "NUMERICO" } });
        // a code saved without a brand is listed too
        await factory.Call<IAppCodeService>(s => s.Create(new AppCodeView { id_machine_model = model.id_machine_model, id_info_analyte = info.id_info_analyte, code = "K0", convertion_factor = "1", methods = new() }));
        // Exam names are listed as the bracketed code followed by the upper-case name.
        Assert.Equal("[ POT ] GLUCOSA POT", (await Codes(s => s.ListInterfaceAppCodes(model.id_machine_model))).First().name_exam);
        // The machine model and app code are matched regardless of case: "k2" finds "K2".
        Assert.Equal("POT", Assert.Single(Assert.Single(await Codes(s => s.ListAppCodesExam(new() { new() { machine_model = "cobas K", app_code = "k2" } }))).exams).code);
        // The model and app code are again sent in a different case from the stored ones.
        var byCode = await Codes(s => s.ListExamsByAppCode(new Kernel.Domain.DTO.Apis.AppCodesApi.ModelViewByAppCode { machine_model = "COBAS k", app_codes = new() { new() { app_code = "K2" } } }));
        Assert.Equal("POT", Assert.Single(Assert.Single(byCode.listexambyappcode).list_exams).code);
        // An unknown machine model gives a conflict.
        await Conflict(() => Codes(s => s.ListExamsByAppCode(new Kernel.Domain.DTO.Apis.AppCodesApi.ModelViewByAppCode { machine_model = "none", app_codes = new() })));
        // no work order for the nim: an empty answer, never an error; a tube label (nim and sample suffix) finds its order
        Assert.Empty((await Codes(s => s.ListAppCodeByPatient(new ModelAppCodeByNim { nim = "000", machine_model = "COBAS k" }))).listaAppCode);
        // A 13-digit nim. The branch, user and patient are created along with the order.
        var lucia = new WorkOrder { nim = "0012612130001", id_income_type = 1, id_estatus_order = 1, id_branch = (await NewBranch("001")).id_branch, User = new Kernel.Entities.Security.User { username = "u001" },
            patient = new Patient { name = "LUCIA", paternal_surname = "PEREZ", maternal_surname = "GOMEZ" } };
        // Adding the work order exam also saves the new work order it refers to.
        await Add(new WorkOrderExam { id_exam = exam.id_exam, id_estatus_exam = 3, workOrder = lucia });
        // The 15-digit label is the nim plus "01". The returned full name is 15 characters,
        // shorter than the three stored names joined.
        Assert.Equal("LUCIA PEREZ GOM", (await Codes(s => s.ListAppCodeByPatient(new ModelAppCodeByNim { nim = "001261213000101", machine_model = "COBAS k" }))).paciente.full_name);

        Assert.Contains(await factory.Call<IAppCodeMethodService, List<Method>>(s => s.ListMethodsAvailables()), m => m.id_method == other.id_method);
        // the analyte's code names it, on a machine (K2) or without one (K0)
        var bare = await Add(new AppCode { code = "K0", convertion_factor = "1", id_brand = code.id_brand, id_info_analyte = info.id_info_analyte });
        await Add(new AppCodeMethod { id_app_code = bare.id_app_code, id_method = method.id_method, is_active = true });
        var byInfo = await factory.Call<IAppCodeMethodService, List<Acm.AppCodeMethodView>>(s => s.ListFromInfoAnalyte(info.id_info_analyte));
        // Both codes name the info analyte as its code with its name in brackets: "GLU" plus "k",
        // then "GLUCOSA k".
        Assert.Equal(("GLUk[GLUCOSA k]", "GLUk[GLUCOSA k]"), (byInfo.Single(m => m.code == "K2").name_info_analyte, byInfo.Single(m => m.code == "K0").name_info_analyte));
        await factory.Call<IAppCodeService>(s => s.Delete(row.id_app_code));
        // A second delete of the same code gives a conflict.
        await Conflict(() => factory.Call<IAppCodeService>(s => s.Delete(row.id_app_code)));
    }

    /// <summary>
    /// Each branch gets its own commercial line and a state, with every field a branch row needs
    /// filled in.
    /// </summary>
    private async Task<Branch> NewBranch(string name)
    {
        var line = await Add(new CommercialLine { short_name = "LAB", long_name = "LABORATORIO " + name, rfc = "XAXX010101000", theme_color = "#fff" });
        var state = await Add(new State { name = "JALISCO" });
        return await Add(new Branch { name = name, code = name, id_commercial_line = line.id_commercial_line, id_state = state.id_state, number_phone = "1", email = "b@x", address = "a", colony = "c", url = "u", name_responsible = "r", status = "A" });
    }

    [Fact]
    public async Task Maquila()
    {
        // An origin and a destination branch, each on its own commercial line.
        var (origin, destination) = (await NewBranch("CENTRO"), await NewBranch("NORTE"));
        var exam = await NewExam("pcr");
        var other = await NewExam("vih");
        // Sends the full list of exams from the origin to the destination. Each call states the
        // whole set for the origin.
        Task Save(params int[] exams) => factory.Call<IExamBranchesMaquilaService>(s => s.CreateOrUpdate(new Maq.CreateViewModel { id_branch_origin = origin.id_branch, ListExamBranches = exams.Select(e => new Maq.ExamBranches { id_exam = e, id_branch_destination = destination.id_branch }).ToList() }));
        await Save(exam.id_exam, other.id_exam);
        // The second save leaves out the vih exam.
        await Save(exam.id_exam);
        // a pair left out is marked deleted, not removed, and no longer listed; sent again it comes back
        Task<List<Maq.ListExamsBranches>> Listed() => factory.Call<IExamBranchesMaquilaService, List<Maq.ListExamsBranches>>(s => s.ListExamsBranch(origin.id_branch));
        // Only the exam still sent is listed, with its code upper case.
        Assert.Equal("PCR", Assert.Single(await Listed()).code);
        // The pair left out keeps its row, with deleted_at set.
        Assert.NotNull((await factory.Data(db => Task.FromResult(db.ExamBranchesMaquila.Single(x => x.id_exam == other.id_exam)))).deleted_at);
        await Save(exam.id_exam, other.id_exam);
        // Sending vih again brings it back into the list.
        Assert.Equal(new[] { "PCR", "VIH" }, (await Listed()).Select(x => x.code).OrderBy(x => x));
        await factory.Call<IExamBranchesMaquilaService>(s => s.Delete(origin.id_branch, destination.id_branch, other.id_exam));
        // Deleting the same pair again throws NotFound.
        await NotFound(() => factory.Call<IExamBranchesMaquilaService>(s => s.Delete(origin.id_branch, destination.id_branch, other.id_exam)));
    }

    [Fact]
    public async Task ExternalLaboratories()
    {
        var state = await Add(new State { name = "NUEVO LEON" });
        var town = await Add(new Municipality { name = "MONTERREY", id_state = state.id_state });
        // Every laboratory built here has the code "ref", while the name varies.
        Lab.CreateViewModel New(string name) => new() { id_state = state.id_state, id_municipality = town.id_municipality, code = "ref", name = name, business_name = "ref sa", rfc = "rfc", phone = "", address = "calle", colony = "centro", cp = 64000, email = "", web_site = "" };
        await factory.Call<IExternalLaboratoriesService>(s => s.Create(New("Referencia")));
        // "REFERENCIA" collides with "Referencia", so names are compared ignoring case.
        await Conflict(() => factory.Call<IExternalLaboratoriesService>(s => s.Create(New("REFERENCIA"))));
        // The stored name is upper case.
        var lab = Assert.Single(await factory.Call<IExternalLaboratoriesService, List<Lab.ExternalLaboratoriesViewModel>>(s => s.List()), x => x.name == "REFERENCIA");
        // The empty phone comes back as an empty string.
        Assert.Equal(("MONTERREY", ""), (lab.name_municipality, lab.phone));
        // A second laboratory with the same code is accepted. Only its name differs.
        await factory.Call<IExternalLaboratoriesService>(s => s.Create(New("Otro")));
        var update = new Lab.UpdateViewModel { id_external_laboratory = lab.id_external_laboratory, id_state = state.id_state, id_municipality = town.id_municipality, code = "ref", name = "otro", business_name = "b", rfc = "r", address = "a", colony = "c", phone = "81" };
        // Renaming to "otro" collides with the laboratory just stored as "OTRO".
        await Conflict(() => factory.Call<IExternalLaboratoriesService>(s => s.Update(update)));
        update.name = "Referencia Norte";
        await factory.Call<IExternalLaboratoriesService>(s => s.Update(update));
        // The code is stored upper case, and the phone sent in the update is kept.
        Assert.Equal(("REF", "81"), (await factory.Call<IExternalLaboratoriesService, Lab.ExternalLaboratoriesViewModel>(s => s.GetInformationLaboratory(lab.id_external_laboratory))) is var l ? (l.code, l.phone) : default);

        // its exams are the prices it charges; reception hours are kept per exam
        var exam = await NewExam("cult");
        // A price tied to the laboratory rather than to a rate. Its id is the handle for deletion
        // below.
        var price = await Add(new Price { id_exam = exam.id_exam, id_external_laboratory = lab.id_external_laboratory, price = 300, from = DateTime.Now.AddDays(-1) });
        await factory.Call<IExternalLaboratoriesService>(s => s.CreateOrUpdateRanges(new() { new() { id_exam = exam.id_exam, id_external_laboratory = lab.id_external_laboratory, listRanges = new() { new() { days_of_week = "1,2", from = "08:00", to = "14:00" } } } }));
        var test = Assert.Single(await factory.Call<IExternalLaboratoriesService, List<Lab.ListExamsModel>>(s => s.GetTestExternalLaboratory(lab.id_external_laboratory)));
        // The price comes back as a double, and the time text "14:00" as a TimeSpan.
        Assert.Equal((300d, new TimeSpan(14, 0, 0)), (test.price, Assert.Single(test.ListRanges).to));
        await factory.Call<IExternalLaboratoriesService>(s => s.DeleteExamExternalLaboratory(lab.id_external_laboratory, price.id_price));
        // Deleting by price id removes the exam from the laboratory's list.
        Assert.Empty(await factory.Call<IExternalLaboratoriesService, List<Lab.ListExamsModel>>(s => s.GetTestExternalLaboratory(lab.id_external_laboratory)));
        // Deleting the same price again throws NotFound.
        await NotFound(() => factory.Call<IExternalLaboratoriesService>(s => s.DeleteExamExternalLaboratory(lab.id_external_laboratory, price.id_price)));

        // the exams it runs, with a price history: a changed price closes the current one
        await factory.Call<IExternalLaboratoryTestsService>(s => s.CreateExternalLaboratoryTest(new() { new() { id_external_laboratory = lab.id_external_laboratory, id_exam = exam.id_exam, price = 250, listExternalLaboratoryTestReceptions = new() { new() { days_of_week = "1", from = "08:00", to = "12:00" } } } }));
        var row = Assert.Single(await factory.Call<IExternalLaboratoryTestsService, List<LabTest.ListExternalLaboratoryTest>>(s => s.ListExternalLaboratoryTests(lab.id_external_laboratory)));
        // The row shows the exam code upper case, the first price, and the one reception day.
        Assert.Equal(("CULT", 250m, "1"), (row.code_profile_exam, row.price, Assert.Single(row.listExternalLaboratoryTestReceptions).days_of_week));
        var urine = await NewExam("uro");
        // One list both updates the existing test, with a new price and reception, and creates a
        // test for the urine exam, which has no id.
        await factory.Call<IExternalLaboratoryTestsService>(s => s.UpdateExternalLaboratoryTest(new() { new() { id_external_laboratory_test = row.id_external_laboratory_test, id_external_laboratory = lab.id_external_laboratory, id_exam = exam.id_exam, id_external_laboratory_test_price = row.id_external_laboratory_test_price, price = 280, listExternalLaboratoryTestReceptions = new() { new() { days_of_week = "2", from = "09:00", to = "13:00" } } },
            new() { id_external_laboratory = lab.id_external_laboratory, id_exam = urine.id_exam, price = 90, listExternalLaboratoryTestReceptions = new() { new() { days_of_week = "3", from = "07:00", to = "08:00" } } } }));
        var rows = await factory.Call<IExternalLaboratoryTestsService, List<LabTest.ListExternalLaboratoryTest>>(s => s.ListExternalLaboratoryTests(lab.id_external_laboratory));
        // The price is now 280 and the receptions read "1,2": the new day 2 sits beside day 1
        // rather than replacing it.
        Assert.Equal((280m, "1,2"), rows.Single(r => r.id_exam == exam.id_exam) is var u ? (u.price, string.Join(",", u.listExternalLaboratoryTestReceptions!.Select(r => r.days_of_week).Order())) : default);
        Assert.Equal("3", Assert.Single(rows.Single(r => r.id_exam == urine.id_exam).listExternalLaboratoryTestReceptions!).days_of_week);
        // An unknown price id throws NotFound.
        await NotFound(() => factory.Call<IExternalLaboratoryTestsService>(s => s.UpdateExternalLaboratoryTest(new() { new() { id_external_laboratory_test = row.id_external_laboratory_test, id_external_laboratory_test_price = -1 } })));
        await factory.Call<IExamService>(s => s.UpdateDefaultExternalLaboratory(exam.id_exam, lab.id_external_laboratory));
        // The exam's only laboratory is now marked as its default.
        Assert.True(Assert.Single((await Exam(s => s.GetExam(exam.id_exam))).ListExternalLaboratories).is_default);
        // An unknown reception id throws NotFound.
        await NotFound(() => factory.Call<IExternalLaboratoryTestsService>(s => s.DeleteReceptions(-1)));
        await factory.Call<IExternalLaboratoryTestsService>(s => s.Delete(row.id_external_laboratory_test));
        // Deleting the same test again throws NotFound.
        await NotFound(() => factory.Call<IExternalLaboratoryTestsService>(s => s.Delete(row.id_external_laboratory_test)));
        var spare = Assert.Single(await factory.Call<IExternalLaboratoriesService, List<Lab.ExternalLaboratoriesViewModel>>(s => s.List()), x => x.name == "OTRO");
        await factory.Call<IExternalLaboratoriesService>(s => s.Delete(spare.id_external_laboratory));
        // After deletion, the lookup returns null rather than throwing.
        Assert.Null(await factory.Call<IExternalLaboratoriesService, Lab.ExternalLaboratoriesViewModel>(s => s.GetInformationLaboratory(spare.id_external_laboratory)));
        // Deleting the same laboratory again throws NotFound.
        await NotFound(() => factory.Call<IExternalLaboratoriesService>(s => s.Delete(spare.id_external_laboratory)));
    }

    /// <summary>Prices for sale: a branch rate first, else a rate of the commercial line; a referenced exam takes its cheapest laboratory.</summary>
    [Fact]
    public async Task SalePrices()
    {
        var exam = await NewExam("bh");
        var branch = await NewBranch("SUR");
        var line = branch.id_commercial_line;
        // The line's default rate, which the price list below reads.
        var lineRate = await Add(new Rate { name = "PUBLICO", id_commercial_line = line, default_rate = true });
        await Add(new Price { id_exam = exam.id_exam, id_rate = lineRate.id_rate, price = 200, from = DateTime.Now.AddDays(-1) });
        // With strict validation on, this setup gives a conflict.
        await Conflict(() => Exam(s => s.GetExamWithPrice(branch.id_branch, exam.id_exam, line)));
        var priced = await Exam(s => s.GetExamWithPrice(branch.id_branch, exam.id_exam, line, stric_validation: false));
        // With strict validation off, the line rate's price 200 is returned with a tax value of
        // 16.
        Assert.Equal(("PUBLICO", 200m, 16.0), (priced.name_rate, priced.price, priced.value_iva));
        var branchRate = await Add(new Rate { name = "SUCURSAL", id_branch = branch.id_branch, id_commercial_line = line });
        await Add(new Price { id_exam = exam.id_exam, id_rate = branchRate.id_rate, price = 150, from = DateTime.Now.AddDays(-1) });
        // The branch rate's 150 takes over from the line rate's 200.
        Assert.Equal(150m, (await Exam(s => s.GetExamByQuote(exam.id_exam, branch.id_branch, line))).price);
        // An unknown branch and line throw NotFound.
        await NotFound(() => Exam(s => s.GetExamWithPrice(-1, exam.id_exam, -1, stric_validation: false)));
        await NotFound(() => Exam(s => s.GetExamByQuote(-1)));

        var referenced = await NewExam("cov", referenced: true);
        // A referenced exam with no laboratory price is not found for a quote.
        await NotFound(() => Exam(s => s.GetExamByQuote(referenced.id_exam)));
        var state = await Add(new State { name = "SONORA" });
        var town = await Add(new Municipality { name = "HERMOSILLO", id_state = state.id_state });
        // Two laboratories price the exam at 500 and 400.
        foreach (var (name, cost) in new[] { ("CARO", 500m), ("BARATO", 400m) })
        {
            var lab = await Add(new ExternalLaboratories { name = name, code = name, business_name = name, rfc = "r", address = "a", colony = "c", id_state = state.id_state, id_municipality = town.id_municipality });
            await Add(new Price { id_exam = referenced.id_exam, id_external_laboratory = lab.id_external_laboratory, price = cost, from = DateTime.Now.AddDays(-1) });
        }
        var quote = await Exam(s => s.GetExamByQuote(referenced.id_exam));
        // The quote takes the laboratory at 400 and still lists both.
        Assert.Equal(("BARATO", 400m, 2), (quote.name_external_laboratory, quote.price, quote.listExternalLaboratories.Count));

        // price list: the default-rate prices with the production price, cost plus the exam's profit percentage
        await Add(new ProfitTestPercentage { id_exam = exam.id_exam, percentage = 20 });
        var list = Assert.Single(await factory.Call<ITabPriceExamService, List<Tab.ListExamPrice>>(s => s.GetPriceExam(exam.id_exam)));
        // The list keeps the default-rate price, 200, not the branch's 150. The production price
        // is NewExam's cost 12.5 plus 20 percent, which is 15.
        Assert.Equal((200m, 15m), (list.price, list.production_price));
        Assert.Equal(15m, (await factory.Call<ITabPriceExamService, Tab.ListExamPrice>(s => s.GetPriceExamByCommercialLine(exam.id_exam, line))).production_price);
        // An unknown commercial line gives null.
        Assert.Null(await factory.Call<ITabPriceExamService, Tab.ListExamPrice>(s => s.GetPriceExamByCommercialLine(exam.id_exam, -1)));
    }

    [Fact]
    public async Task PriceAndCost()
    {
        var exam = await NewExam("ggt");
        // A rate with no commercial line.
        var rate = await Add(new Rate { name = "GENERAL" });
        // Cost 40 and price 50 are sent in one call.
        await factory.Call<IExamPriceCostService>(s => s.CreateUpdate(new Cost.CreateUpdateExamPriceCostViewModel { id_exam = exam.id_exam, id_rate = rate.id_rate, cost = 40, price = 50 }));
        // a new cost closes the one Create opened; the margin is over the cost
        var page = await factory.Call<IExamPriceCostService, PageResult<Cost.ExamPriceCostViewModel>>(s => s.List(new IPaginationUtility(), rate.id_rate, "ggt"));
        // The margin is (50 − 40) / 40 × 100 = 25.
        Assert.Equal((40m, 50m, 25m), Assert.Single(page.results) is var r ? (r.production_cost, r.sell_price, r.margin_gain) : default);
        // An unknown exam throws NotFound.
        await NotFound(() => factory.Call<IExamPriceCostService>(s => s.CreateUpdate(new() { id_exam = -1 })));
    }

    [Fact]
    public async Task Loinc()
    {
        // Two codes whose components both contain "Gluc".
        foreach (var (num, component) in new[] { ("2345-7", "Glucose"), ("2339-0", "Glucose [Mass]") })
            await Add(new Kernel.Entities.Configuration.Loinc { loinc_num = num, component = component, status_reason = "", ExternalCopyrightLink = "", PanelType = "", AskAtOrderEntry = "", AssociatedObservations = "", VersionFirstReleased = "", ValidHL7AttachmentRequest = "", DisplayName = "" });
        // codes already mapped are left out
        await Add(new Mapto { loinc = "2339-0", map_to = "2345-7" });
        // The mapped code 2339-0 is left out, and the other is shown as the component followed by
        // the code in brackets.
        Assert.Equal("Glucose[2345-7]", Assert.Single(await factory.Call<ILoincService, List<Kernel.Domain.DTO.Configuration.Loincs.LoincViewModel>>(s => s.Search("Gluc"))).component);
        // The call is synchronous, so it is wrapped in a task to pass through Call. It returns a
        // file name.
        var label = await factory.Call<ILoincService, string>(s => Task.FromResult(s.CodigoBarras()));
        // The file is looked for under Storage/Stickers, relative to the current directory.
        Assert.True(File.Exists(Path.Combine("Storage", "Stickers", label)));
    }
}
