using System.Text;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Selects;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Kernel.Tests;

/// <summary>Issue 9: the exam catalog, through the program's own services.</summary>
public class ExamCatalogTests : IClassFixture<KernelFactory>
{
    private readonly KernelFactory factory;

    public ExamCatalogTests(KernelFactory factory) => this.factory = factory;

    private Task<T> Add<T>(T entity) where T : class => factory.Data(async db => { db.Add(entity); await db.SaveChangesAsync(); return entity; });
    private Task<T> Exam<T>(Func<IExamService, Task<T>> call) => factory.Call(call);
    private static IFormFile Csv(string name, string text) => new FormFile(new MemoryStream(Encoding.UTF8.GetBytes(text)), 0, Encoding.UTF8.GetByteCount(text), "csvFile", name);

    /// <summary>An exam on a fresh section, specimen and provenance, made through ExamService.Create.</summary>
    private async Task<DetailViewModel> NewExam(string code, bool referenced = false)
    {
        var section = await Add(new Section { name = "QUIMICA " + code, abbreviation = "QC", enable_reception = true });
        var specimen = await Add(new Specimen { name = "SUERO", abbreviation = "SU" });
        var provenance = await Add(new SpecimenProvenance { name = "VENOSA", abbreviation = "VE" });
        var item = await Add(new SamplingItem { name = "TUBO ROJO " + code });
        return await Exam(s => s.Create(new CreateViewModel
        {
            id_section = section.id_section, id_specimen = specimen.id_specimen, id_specimen_provenance = provenance.id_specimen_provenance,
            code = code, alias = "alias " + code, name = "glucosa " + code, abbreviation = code, cost = 12.5m, is_simple = true,
            is_referenced = referenced, list_prices = new(), list_transports = new() { new() { id_transport = item.id_sampling_item } }
        }));
    }

    [Fact]
    public async Task Exams()
    {
        var exam = await NewExam("glu", referenced: true);
        Assert.Equal("GLUCOSA GLU (GLU)", exam.name_code);
        var read = await Exam(s => s.GetExam(exam.id_exam));
        Assert.Equal(("QUIMICA glu", "TUBO ROJO glu"), (read.name_section, Assert.Single(read.select_transports).label));
        Assert.Equal(0, (await Exam(s => s.GetExam(-1))).id_exam);
        Assert.Equal("No se ha concluido el proceso de configuración del examen seleccionado: GLUCOSA GLU", (await Exam(s => s.Get(exam.id_exam))).validation);

        var page = await Exam(s => s.List(new IPaginationUtility { EnablePagination = true }, search: "GLU"));
        Assert.Equal(exam.id_exam, Assert.Single(page.results).id_exam);
        Assert.Contains(await Exam(s => s.ListDetail()), x => x.id_exam == exam.id_exam);
        Assert.Contains(await Exam(s => s.ListReferenceExams()), x => x.id_exam == exam.id_exam);
        Assert.Equal("GLU GLUCOSA GLU", Assert.Single(await Exam(s => s.GetReferencedTest("glu"))).component);
        Assert.Single(await Exam(s => s.GetExamSections(read.id_section)));

        var simple = await NewExam("hb");
        await Add(new ExamSimpleExam { id_exam = exam.id_exam, id_simple_exam = simple.id_exam });
        Assert.Equal(simple.id_exam, Assert.Single(await Exam(s => s.ListSimpleExams(exam.id_exam))).id_exam);

        await Add(new ReferenceType { name = "INTERNA" });
        Assert.Contains("INTERNA", (await Exam(s => s.GetReferencesTypes())).Values);

        // Update keeps the text as sent and replaces the sampling items
        await factory.Call<IExamService>(s => s.Update(new UpdateViewModel
        {
            id_exam = exam.id_exam, id_section = read.id_section, id_specimen = read.id_specimen, id_specimen_provenance = read.id_specimen_provenance,
            code = "glu", alias = "g", name = "Glucosa", abbreviation = "glu", select_transports = new()
        }));
        read = await Exam(s => s.GetExam(exam.id_exam));
        Assert.Equal(("Glucosa", 0), (read.name, read.select_transports.Count));

        // CreateOrUpdate: id 0 creates through Create's checks, any other id updates
        var made = await Exam(s => s.CreateOrUpdate(new ExamViewModel
        {
            id_section = read.id_section, id_specimen = read.id_specimen, id_specimen_provenance = read.id_specimen_provenance,
            code = "col", alias = "col", name = "colesterol", abbreviation = "col", select_transports = new()
        }));
        Assert.True(made.created);
        Assert.Equal("COLESTEROL", made.data.name);
        read.name = "Colesterol total"; read.id_exam = made.data.id_exam; read.code = "COL"; read.select_transports = new();
        var updated = await Exam(s => s.CreateOrUpdate(read));
        Assert.Equal((false, "Colesterol total"), (updated.created, updated.data.name));

        await factory.Call<IExamService>(s => s.Delete(made.data.id_exam));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IExamService>(s => s.Delete(made.data.id_exam)));
    }

    /// <summary>Create's and Update's name and code checks; GetExam/Get strict; ExamValidation's steps.</summary>
    [Fact]
    public async Task ExamRules()
    {
        var exam = await NewExam("tsh");
        await Assert.ThrowsAsync<KernelConflictException>(() => NewExam("tsh"));
        var other = await NewExam("t4");
        var read = await Exam(s => s.GetExam(other.id_exam));
        Task Update(string code, string name) => factory.Call<IExamService>(s => s.Update(new UpdateViewModel
        {
            id_exam = other.id_exam, id_section = read.id_section, id_specimen = read.id_specimen, id_specimen_provenance = read.id_specimen_provenance,
            code = code, name = name, alias = "a", abbreviation = "a", select_transports = new()
        }));
        Assert.Equal("Ya existe un examen con el mismo nombre", (await Assert.ThrowsAsync<KernelConflictException>(() => Update("T4", "Glucosa TSH"))).Message);
        Assert.Equal("El código ya existe en otro examen", (await Assert.ThrowsAsync<KernelConflictException>(() => Update("TSH", "otro"))).Message);
        await Add(new Profile { code = "PERF", name = "PERFIL" });
        Assert.Equal("El código ya existe en otro perfil", (await Assert.ThrowsAsync<KernelConflictException>(() => Update("perf", "otro"))).Message);
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IExamService>(s => s.Update(new UpdateViewModel { id_exam = -1 })));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => Exam(s => s.GetExam(-1, true)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => Exam(s => s.Get(exam.id_exam, true)));

        Assert.Equal("El Examen Solicitado no Existe", await Exam(s => s.ExamValidation(-1)));
        await factory.Call<IExamService>(s => s.UpdateCompleteExam(exam.id_exam));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => factory.Call<IExamService>(s => s.UpdateCompleteExam(-1)));
        Assert.Null(await Exam(s => s.ExamValidation(exam.id_exam)));
        var line = await Add(new CommercialLine { short_name = "LAB", long_name = "LABORATORIO", rfc = "XAXX010101000", theme_color = "#fff" });
        Assert.Equal("El Exámen GLUCOSA TSH no cuenta con un Precio de Venta", await Exam(s => s.ExamValidation(exam.id_exam, line.id_commercial_line)));
        var rate = await Add(new Rate { name = "PUBLICO", id_commercial_line = line.id_commercial_line });
        await Add(new Price { id_exam = exam.id_exam, id_rate = rate.id_rate, price = 100, from = DateTime.Now.AddDays(-1) });
        Assert.Null(await Exam(s => s.ExamValidation(exam.id_exam, line.id_commercial_line)));

        // the default external laboratory must be one that runs the exam
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IExamService>(s => s.UpdateDefaultExternalLaboratory(exam.id_exam, -1)));
    }

    [Fact]
    public async Task ExamUploads()
    {
        var exam = await NewExam("urea");
        // new exams take specimen 3 and provenance 1
        while ((await Add(new Specimen { name = "S" })).id_specimen < 3) { }
        // exams by CSV: code, abbreviation, name, LOCAL/other, price, section, days, complejo/other; sections found or made by name
        await factory.Call<IExamService>(s => s.UploadFile(new UploadCsv { csvFile = Csv("exams.csv", "code,abb,name,local,price,section,days,type\nCREA,CR,Creatinina,LOCAL,,Quimica urea,1,complejo\nALB,AL,Albumina,EXTERNO,,Inmunologia,2,simple\n") }));
        var exams = await factory.Data(db => Task.FromResult(db.Exams.Where(e => e.code == "CREA" || e.code == "ALB").OrderBy(e => e.code).Select(e => new { e.code, e.is_simple, e.is_referenced, e.Section!.name }).ToList()));
        Assert.Equal(new[] { ("ALB", true, true, "INMUNOLOGIA"), ("CREA", false, false, "QUIMICA urea") }, exams.Select(e => (e.code, e.is_simple, e.is_referenced, e.name)));

        // indications by CSV (code, indication), then set by list, listed and removed one by one
        await factory.Call<IExamService>(s => s.UploadFileExamIndications(new UploadCsv { csvFile = Csv("ind.csv", "code,indication\nurea,ayuno de 8 horas\nurea,Ayuno de 8 horas\n") }));
        var fasting = Assert.Single(await Exam(s => s.ListIndicationsByExam(exam.id_exam)));
        Assert.Equal("AYUNO DE 8 HORAS", fasting.indication);
        var water = await Add(new ExamIndication { indication = "BEBER AGUA" });
        await factory.Call<IExamService>(s => s.CreateOrUpdateExamIndications(new CreateIndicationExamViewModel { id_exam = exam.id_exam, ListIndications = new() { new() { id_exam_indication = water.id_exam_indication } } }));
        Assert.Equal("BEBER AGUA", Assert.Single(await Exam(s => s.ListIndicationsByExam(exam.id_exam))).indication);
        await factory.Call<IExamService>(s => s.DeleteIndicationByExam(exam.id_exam, water.id_exam_indication));
        Assert.Empty(await Exam(s => s.ListIndicationsByExam(exam.id_exam)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IExamService>(s => s.DeleteIndicationByExam(exam.id_exam, water.id_exam_indication)));
    }
}
