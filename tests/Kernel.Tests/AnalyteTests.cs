using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.PrecodedTexts;
using PText = Kernel.Domain.DTO.Configuration.PrecodedTexts;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;
using Xunit;

namespace Kernel.Tests;

/// <summary>Issue 10: analytes of an exam, their reference values and alerts, formulas, precoded texts.</summary>
public class AnalyteTests : IClassFixture<KernelFactory>
{
    protected readonly KernelFactory factory;
    private static int methodIds = 7000;

    public AnalyteTests(KernelFactory factory) => this.factory = factory;

    protected Task<T> Add<T>(T entity) where T : class => factory.Data(async db => { db.Add(entity); await db.SaveChangesAsync(); return entity; });
    protected Task<T> Exam<T>(Func<IExamService, Task<T>> call) => factory.Call(call);
    protected Task Exam(Func<IExamService, Task> call) => factory.Call(call);

    /// <summary>
    /// A non-simple exam and one method id: ranges store it both as exam method and as app code method (CreateOrUpdateAnalytes
    /// writes id_exam_method into both), so an exam method and an app code method share it.
    /// </summary>
    protected async Task<(int exam, int method)> NewExam(string code)
    {
        var section = await Add(new Section { name = "QUIMICA " + code, abbreviation = "QC" });
        var specimen = await Add(new Specimen { name = "SUERO" });
        var provenance = await Add(new SpecimenProvenance { name = "VENOSA" });
        var exam = (await Exam(s => s.Create(new Kernel.Domain.DTO.Configuration.Exams.CreateViewModel
        {
            id_section = section.id_section, id_specimen = specimen.id_specimen, id_specimen_provenance = provenance.id_specimen_provenance,
            code = code, alias = code, name = "perfil " + code, abbreviation = code, list_prices = new(), list_transports = new()
        }))).id_exam;
        var method = await Add(new Method { name = "ENZIMATICO", code = "ENZ" });
        var info = await Add(new InfoAnalyte { name = "GLU", code = "GLU" + code });
        var appCode = await Add(new AppCode { code = "A" + code, convertion_factor = "1", id_info_analyte = info.id_info_analyte });
        var id = Interlocked.Increment(ref methodIds);
        await Add(new AppCodeMethod { id_app_code_method = id, id_app_code = appCode.id_app_code, id_method = method.id_method, is_active = true });
        await Add(new ExamMethod { id_exam_method = id, id_exam = exam, name = "ENZIMATICO", code = "ENZ", id_method = method.id_method, firstOption = true, is_active = true });
        return (exam, id);
    }

    /// <summary>Saves a numeric, a text, a qualitative and a precoded analyte, each with its own ranges and alerts.</summary>
    protected async Task<Dictionary<string, Analyte>> NewAnalytes(int exam, int method, int typePrecoded, int precoded)
    {
        List<AnalyteAgeGenderRangeViewModel> Range() => new() { new() { id_analyte_age_gender_range = -1, id_exam_method = method, days_from = 0, days_to = 36500 } };
        await Exam(s => s.CreateOrUpdateAnalytes(new()
        {
            new() { id_analyte = -1, id_exam = exam, name = "Glucosa", name_analyte_group = "QUIMICA", id_type_analyte = 2, integers = 3, compute = "x*18", print = true, analyte_age_gender_ranges = Range(),
                analyte_number_alerts = new() { new() { id_analyte_age_gender_range = -1, low_alert = 40, low = 70, normal_min = 70, normal_max = 110, high = 110, high_alert = 400 } } },
            new() { id_analyte = -2, id_analyte_group = 0, id_exam = exam, name = "Observaciones", id_type_analyte = 6, analyte_age_gender_ranges = Range(),
                analyte_text_alerts = new() { new() { id_analyte_age_gender_range = -1, text = "Revisar muestra" } } },
            new() { id_analyte = -3, id_analyte_group = 0, id_exam = exam, name = "Antigeno", id_type_analyte = 4, integers = 1, decimals = 1, compute = "", replace = false, id_type_precoded_text = typePrecoded, analyte_age_gender_ranges = Range(),
                analyte_number_ranges = new() { new() { id_analyte_number_custom_value = 0, id_analyte_age_gender_range = -1, from = 0, to = 0.9, text = "NEGATIVO" } } },
            new() { id_analyte = -4, id_analyte_group = 0, id_exam = exam, name = "Aspecto", id_type_analyte = 1, id_type_precoded_text = typePrecoded, list_availables = new() { new() { id_precoded_text = precoded } } },
        }));
        return await factory.Data(db => Task.FromResult(db.Analytes.Where(a => a.id_exam == exam).ToDictionary(a => a.name!)));
    }

    private async Task<(int type, int precoded)> NewPrecoded(string name)
    {
        var type = await Add(new TypePrecodedText { name = name });
        var text = await factory.Call<IPrecodedTextService, PrecodedTextViewModel>(s => s.Create(new PText.CreateViewModel { id_type_precoded_text = type.id_type_precoded_text, text = "claro" }));
        return (type.id_type_precoded_text, text.id_precoded_text);
    }

    [Fact]
    public async Task Analytes()
    {
        var (exam, method) = await NewExam("qs");
        var (type, precoded) = await NewPrecoded("ASPECTO");
        var a = await NewAnalytes(exam, method, type, precoded);
        var listed = await Exam(s => s.GetAnalytesFromExam(exam));
        Assert.Equal(new[] { "Antigeno", "Aspecto", "Glucosa", "Observaciones" }, listed.Select(x => x.name));
        Assert.Equal(("x*18", "ASPECTO"), (listed[2].compute, listed[1].name_type_precoded_text));
        Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { "Glucosa", "Observaciones", "Antigeno", "Aspecto" }.Select(n => a[n].position));
        // groups: made by name once per exam, found again in any case
        var group = Assert.Single(await Exam(s => s.GetGroupAnalytes(exam)));
        Assert.Equal(group.id_analyte_group, await Exam(s => Task.FromResult(s.CreateAnalyteGroup(exam, "quimica"))));
        Assert.Equal("QUIMICA", Assert.Single(await Exam(s => s.GetExamAnalyteGroups(exam))).name);
        Assert.Equal(3, (await Exam(s => s.GetExamAnalyteWithoutGroup(exam))).Count);
        Assert.Equal(new[] { "Antigeno", "Glucosa" }, (await Exam(s => s.GetAnalytesAvailableFromExam(exam))).Select(x => x.name).OrderBy(x => x));

        // screen and print order come from the posted tree; group 0 takes analytes out of their group
        var tree = new List<OrderAnalytesGroupViewModel>
        {
            new() { id = "grupo-0", subItems = new() { new() { id = "analito-" + a["Glucosa"].id_analyte }, new() { id = "analito-" + a["Aspecto"].id_analyte } } },
            new() { id = "grupo-" + group.id_analyte_group, subItems = new() { new() { id = "analito-" + a["Antigeno"].id_analyte } } },
        };
        await Exam(s => s.OrderAnalytes(tree));
        await Exam(s => s.OrderAnalytesPrint(tree));
        var ordered = await factory.Data(db => Task.FromResult(db.Analytes.Where(x => x.id_exam == exam && x.position_print != null).OrderBy(x => x.position).ToList()));
        Assert.Equal(new[] { ("Glucosa", 1, (int?)null), ("Aspecto", 2, null), ("Antigeno", 3, group.id_analyte_group) }, ordered.Select(x => (x.name!, x.position, x.id_analyte_group)));
        await Assert.ThrowsAsync<FormatException>(() => Exam(s => s.OrderAnalytes(new() { new() { id = "g-1", subItems = new() } })));

        await Exam(s => s.DeleteAnalyte(a["Observaciones"].id_analyte));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => Exam(s => s.DeleteAnalyte(a["Observaciones"].id_analyte)));
        // a precoded analyte must name an existing type
        await Assert.ThrowsAsync<KernelConflictException>(() => Exam(s => s.CreateOrUpdateAnalytes(new() { new() { id_analyte = -1, id_analyte_group = 0, id_exam = exam, name = "x", id_type_analyte = 1 } })));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => Exam(s => s.CreateOrUpdateAnalytes(new() { new() { id_analyte = -1, id_analyte_group = 0, id_exam = exam, name = "y", id_type_analyte = 1, id_type_precoded_text = -5 } })));
        await Add(new TypeAnalyte { name = "BACTERIA", is_micro = true });
        Assert.Contains(await Exam(s => s.GetTypeAnalytes(true)), t => t.name == "BACTERIA");
        Assert.DoesNotContain(await Exam(s => s.GetTypeAnalytes()), t => t.name == "BACTERIA");
    }
}
