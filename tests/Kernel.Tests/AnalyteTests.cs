/*
 * Integration tests for exam analytes: their types and groups, screen and print order, reference
 * ranges with number and text alerts, qualitative values, precoded texts, formulas, result
 * comments and curves. NewExam, NewPrecoded and NewAnalytes build the same exam with four analytes
 * for every test, and AnalyteRedisTests reuses them. Rows are written directly through the
 * factory's Data callback, and the services are driven through Call. The tests then check what the
 * services return against rows read back from the database. Each test uses its own exam code, so
 * tests sharing the fixture's database keep their data apart.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.PrecodedTexts;
using PText = Kernel.Domain.DTO.Configuration.PrecodedTexts;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;
using Xunit;

namespace Kernel.Tests;

/// <summary>Analytes of an exam, their reference values and alerts, formulas, precoded texts.</summary>
public class AnalyteTests : IClassFixture<KernelFactory>
{
    private readonly KernelFactory factory;

    public AnalyteTests(KernelFactory factory) => this.factory = factory;

    /// <summary>
    /// Returns the caught exception, not just the assertion result, so a caller can also check its
    /// Message, as CommentsAndCurves does.
    /// </summary>
    private static Task<KernelNotFoundException> NotFound(Func<Task> call) => Assert.ThrowsAsync<KernelNotFoundException>(call);
    /// <summary>
    /// Adds and saves one entity, then returns the same instance, so callers read the keys the
    /// database generated straight off it.
    /// </summary>
    private Task<T> Add<T>(T entity) where T : class => factory.Data(async db => { db.Add(entity); await db.SaveChangesAsync(); return entity; });
    /// <summary>
    /// Two overloads resolve IExamService through the factory: one for calls that return a value,
    /// and one for calls that only complete.
    /// </summary>
    private Task<T> Exam<T>(Func<IExamService, Task<T>> call) => factory.Call(call);
    private Task Exam(Func<IExamService, Task> call) => factory.Call(call);

    /// <summary>A non-simple exam with one exam method and no app code method, and the analyte types 1-7.</summary>
    internal async Task<(int exam, int method)> NewExam(string code)
    {
        // The exam code is added to the section name, so each test's NewExam call creates a
        // section with a different name.
        var section = await Add(new Section { name = "QUIMICA " + code, abbreviation = "QC" });
        var specimen = await Add(new Specimen { name = "SUERO" });
        var provenance = await Add(new SpecimenProvenance { name = "VENOSA" });
        // The exam is created through the service rather than inserted, and only the id of the
        // returned model is kept.
        var exam = (await Exam(s => s.Create(new Kernel.Domain.DTO.Configuration.Exams.CreateViewModel
        {
            id_section = section.id_section, id_specimen = specimen.id_specimen, id_specimen_provenance = provenance.id_specimen_provenance,
            code = code, alias = code, name = "perfil " + code, abbreviation = code, list_prices = new(), list_transports = new()
        }))).id_exam;
        var method = await Add(new Method { name = "ENZIMATICO", code = "ENZ" });
        // Type ids come from list positions, so "Precodificado" is 1, "Numerico" 2, "Cualitativo"
        // 4, "Texto" 6 and "Complejo" 7. These are the ids used by NewAnalytes and Formulas. A
        // type already present is reused through Find, so later calls on the shared database add
        // no duplicate ids. ToList is required: Select is lazy, and without it no row would be
        // looked up or added.
        await factory.Data(db => Task.FromResult(new[] { "Precodificado", "Numerico", "Calculado", "Cualitativo", "Microbiologia", "Texto", "Complejo" }
            .Select((name, i) => db.TypeAnalytes.Find(i + 1) ?? db.Row(new TypeAnalyte { id_type_analyte = i + 1, name = name })).ToList()));
        // The exam method is active and marked as first option, and its id is what every range
        // posted by NewAnalytes points to.
        return (exam, (await Add(new ExamMethod { id_exam = exam, name = "ENZIMATICO", code = "ENZ", id_method = method.id_method, firstOption = true, is_active = true })).id_exam_method);
    }

    /// <summary>
    /// Saves a numeric (one decimal, men), a text (no group), a qualitative (all ages) and a precoded analyte, each with its own
    /// ranges and alerts.
    /// </summary>
    internal async Task<Dictionary<string, Analyte>> NewAnalytes(int exam, int method, int typePrecoded, int precoded)
    {
        // Builds a single range with the temporary id -1, tied to the exam method, from day 0 to
        // the given day. A null gender comes back labelled "Indistinto", and gender 2 comes back
        // as "Masculino" in ReferenceValues.
        List<AnalyteAgeGenderRangeViewModel> Range(int? gender = null, int days = 36500) => new() { new() { id_analyte_age_gender_range = -1, id_exam_method = method, id_gender = gender, days_from = 0, days_to = days } };
        // Negative id_analyte values mark new analytes. Each analyte's alerts and number ranges
        // refer to -1, the temporary id of that analyte's own range. Glucosa names its group
        // "QUIMICA", so the group is created by name. Antigeno and Aspecto pass group 0, and
        // Observaciones passes no group at all. Aspecto gets no range, only one available precoded
        // text.
        await Exam(s => s.CreateOrUpdateAnalytes(new()
        {
            new() { id_analyte = -1, id_exam = exam, name = "Glucosa", name_analyte_group = "QUIMICA", id_type_analyte = 2, integers = 3, decimals = 1, compute = "x*18", print = true, analyte_age_gender_ranges = Range(2),
                analyte_number_alerts = new() { new() { id_analyte_age_gender_range = -1, low_alert = 40, low = 70, normal_min = 70, normal_max = 110, high = 110, high_alert = 400 } } },
            new() { id_analyte = -2, id_exam = exam, name = "Observaciones", id_type_analyte = 6, analyte_age_gender_ranges = Range(),
                analyte_text_alerts = new() { new() { id_analyte_age_gender_range = -1, text = "Revisar muestra" } } },
            new() { id_analyte = -3, id_analyte_group = 0, id_exam = exam, name = "Antigeno", id_type_analyte = 4, integers = 1, decimals = 1, compute = "", replace = false, id_type_precoded_text = typePrecoded, analyte_age_gender_ranges = Range(days: 0),
                analyte_number_ranges = new() { new() { id_analyte_number_custom_value = 0, id_analyte_age_gender_range = -1, from = 0, to = 0.9, text = "NEGATIVO" } } },
            new() { id_analyte = -4, id_analyte_group = 0, id_exam = exam, name = "Aspecto", id_type_analyte = 1, id_type_precoded_text = typePrecoded, list_availables = new() { new() { id_precoded_text = precoded } } },
        }));
        // Analytes are keyed by name. ToDictionary would throw if two analytes of the exam shared
        // a name, which these four do not.
        return await factory.Data(db => Task.FromResult(db.Analytes.Where(a => a.id_exam == exam).ToDictionary(a => a.name!)));
    }

    /// <summary>
    /// The type is inserted directly, while its first text, "claro", goes through
    /// IPrecodedTextService. Both ids are returned so analytes and availability lists can refer to
    /// them.
    /// </summary>
    internal async Task<(int type, int precoded)> NewPrecoded(string name)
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
        // This listing comes back in name order, so index 1 is Aspecto, which carries its precoded
        // type's name, and index 2 is Glucosa, which carries its formula.
        var listed = await Exam(s => s.GetAnalytesFromExam(exam));
        Assert.Equal(new[] { "Antigeno", "Aspecto", "Glucosa", "Observaciones" }, listed.Select(x => x.name));
        Assert.Equal(("x*18", "ASPECTO"), (listed[2].compute, listed[1].name_type_precoded_text));
        Assert.Equal(new[] { "Cualitativo", "Precodificado", "Numerico", "Texto" }, listed.Select(x => x.name_type_analyte));
        // GetAnalytes follows position instead, and position is the order the analytes were posted
        // in: Glucosa first, with its one decimal.
        var full = await Exam(s => s.GetAnalytes(exam));
        Assert.Equal(new[] { "Numerico", "Texto", "Cualitativo", "Precodificado" }, full.Select(x => x.name_type_analyte));
        Assert.Equal(1, full[0].decimals);
        // a unit to convert to is named with the unit
        var mg = await Add(new Unit { unit = "miligramos", abbreviation = "mg" });
        // ExecuteUpdateAsync writes id_unit_to in the database without loading the row, so the
        // next service call must read the new value from there.
        await factory.Data(db => db.AnalyteNumbers.Where(x => x.id_analyte == a["Glucosa"].id_analyte).ExecuteUpdateAsync(x => x.SetProperty(n => n.id_unit_to, mg.id_unit)));
        var converted = (await Exam(s => s.GetAnalytes(exam)))[0];
        // The unit is shown as its name followed by its abbreviation in parentheses, and the
        // formula stays as it was.
        Assert.Equal(("miligramos (mg)", "x*18"), (converted.name_unit_to, converted.compute));
        Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { "Glucosa", "Observaciones", "Antigeno", "Aspecto" }.Select(n => a[n].position));
        // groups: made by name once per exam, found again in any case
        var group = Assert.Single(await Exam(s => s.GetGroupAnalytes(exam)));
        Assert.Equal(group.id_analyte_group, await Exam(s => Task.FromResult(s.CreateAnalyteGroup(exam, "quimica"))));
        Assert.Equal("QUIMICA", Assert.Single(await Exam(s => s.GetExamAnalyteGroups(exam))).name);
        // Three analytes have no group: Observaciones, Antigeno and Aspecto.
        Assert.Equal(3, (await Exam(s => s.GetExamAnalyteWithoutGroup(exam))).Count);
        // Only the numeric and qualitative analytes come back; the text and precoded ones do not.
        // The names are sorted because the service's order is not under test.
        Assert.Equal(new[] { "Antigeno", "Glucosa" }, (await Exam(s => s.GetAnalytesAvailableFromExam(exam))).Select(x => x.name).OrderBy(x => x));

        // screen and print order come from the posted tree; group 0 takes analytes out of their group
        var tree = new List<OrderAnalytesGroupViewModel>
        {
            new() { id = "grupo-0", subItems = new() { new() { id = "analito-" + a["Glucosa"].id_analyte }, new() { id = "analito-" + a["Aspecto"].id_analyte } } },
            new() { id = "grupo-" + group.id_analyte_group, subItems = new() { new() { id = "analito-" + a["Antigeno"].id_analyte } } },
        };
        // The same tree is posted twice, once for the screen order and once for the print order.
        await Exam(s => s.OrderAnalytes(tree));
        await Exam(s => s.OrderAnalytesPrint(tree));
        // Only analytes placed by the print order are read. Observaciones is not in the tree, and
        // the three-item expectation shows that it is left out.
        var ordered = await factory.Data(db => Task.FromResult(db.Analytes.Where(x => x.id_exam == exam && x.position_print != null).OrderBy(x => x.position).ToList()));
        // Positions run 1 to 3 across both groups in tree order. Glucosa, placed under grupo-0,
        // loses its QUIMICA group, and Antigeno joins that group.
        Assert.Equal(new[] { ("Glucosa", 1, (int?)null), ("Aspecto", 2, null), ("Antigeno", 3, group.id_analyte_group) }, ordered.Select(x => (x.name!, x.position, x.id_analyte_group)));
        // An id that is not in the "grupo-" or "analito-" form makes OrderAnalytes throw
        // FormatException.
        await Assert.ThrowsAsync<FormatException>(() => Exam(s => s.OrderAnalytes(new() { new() { id = "g-1", subItems = new() } })));

        // an analyte goes with its ranges and their alerts
        await Exam(s => s.DeleteAnalyte(a["Glucosa"].id_analyte));
        // Deleting the analyte also removes its age and gender ranges. Deleting it a second time
        // then reports not found.
        Assert.False(await factory.Data(db => Task.FromResult(db.AnalyteAgeGenderRanges.Any(r => r.id_analyte == a["Glucosa"].id_analyte))));
        await NotFound(() => Exam(s => s.DeleteAnalyte(a["Glucosa"].id_analyte)));
        // a precoded analyte must name an existing type
        await Assert.ThrowsAsync<KernelConflictException>(() => Exam(s => s.CreateOrUpdateAnalytes(new() { new() { id_analyte = -1, id_analyte_group = 0, id_exam = exam, name = "x", id_type_analyte = 1 } })));
        await NotFound(() => Exam(s => s.CreateOrUpdateAnalytes(new() { new() { id_analyte = -1, id_analyte_group = 0, id_exam = exam, name = "y", id_type_analyte = 1, id_type_precoded_text = -5 } })));
        // A microbiology type with a fixed id 100 is listed only when GetTypeAnalytes is asked for
        // microbiology types.
        await Add(new TypeAnalyte { id_type_analyte = 100, name = "BACTERIA", is_micro = true });
        Assert.Contains(await Exam(s => s.GetTypeAnalytes(true)), t => t.name == "BACTERIA");
        Assert.DoesNotContain(await Exam(s => s.GetTypeAnalytes()), t => t.name == "BACTERIA");
    }

    [Fact]
    public async Task ReferenceValues()
    {
        var (exam, method) = await NewExam("rv");
        var (type, precoded) = await NewPrecoded("RV");
        var a = await NewAnalytes(exam, method, type, precoded);
        var glu = a["Glucosa"].id_analyte;
        // numeric alerts of the active ranges, labelled with the exam method and the sex
        var alert = Assert.Single(await Exam(s => s.GetAnalyteNumberAlerts(glu)));
        Assert.Equal((70d, 110d, "ENZIMATICO // Masculino"), (alert.normal_min, alert.normal_max, alert.age_gender_range_format));
        var range = Assert.Single(await Exam(s => s.ListAnalyteAgeGenderRangeFromAnalyte(glu)));
        // A range with number alerts reports reference values and no precoded text, and it keeps
        // the default last day of 36500.
        Assert.Equal((true, false, 36500), (range.reference_values, range.precoded_text, range.days_to));
        var labelled = Assert.Single(await Exam(s => s.GetAnalyteAgeGenderRangesFromAnalyte(glu)));
        // This listing labels the range with the exam method alone and exposes the gender id and
        // the method id separately.
        Assert.Equal(("ENZIMATICO", (int?)2, true, range.id_method), (labelled.format_age_gender_range, labelled.id_gender, labelled.reference_values, labelled.id_method));
        // The alert id is nullable in the view model and is cast for the delete call.
        await Exam(s => s.DeleteAnalyteNumberAlert((int)alert.id_analyte_number_alert!));
        Assert.Empty(await Exam(s => s.GetAnalyteNumberAlerts(glu)));
        Assert.Empty(await Exam(s => s.GetAnalyteNumberAlerts(-1)));
        await NotFound(() => Exam(s => s.DeleteAnalyteNumberAlert(-1)));

        // values by range of a qualitative analyte
        var custom = Assert.Single(await Exam(s => s.GetAnalyteNumberCustomValues(a["Antigeno"].id_analyte)));
        // Antigeno's range has no gender, so it is labelled "Indistinto", and its last day is 0,
        // as posted.
        Assert.Equal(("NEGATIVO", 0.9, "ENZIMATICO // Indistinto", 0), (custom.text, custom.to, custom.age_gender_range_format, custom.days_to));
        await Exam(s => s.DeleteAnalyteNumberCustomValues(custom.id_analyte_number_custom_value!.Value));
        Assert.Empty(await Exam(s => s.GetAnalyteNumberCustomValues(a["Antigeno"].id_analyte)));
        await NotFound(() => Exam(s => s.DeleteAnalyteNumberCustomValues(custom.id_analyte_number_custom_value!.Value)));

        // a deleted range is only deactivated, with its alerts
        await Exam(s => s.DeleteAnalyteAgeGenderRange(range.id_analyte_age_gender_range!.Value));
        Assert.Empty(await Exam(s => s.ListAnalyteAgeGenderRangeFromAnalyte(glu)));
        await NotFound(() => Exam(s => s.DeleteAnalyteAgeGenderRange(-1)));

        // one global reference text per exam
        Assert.Null((await Exam(s => s.GlobalReferenceValue(exam))).reference_value);
        await Exam(s => s.SaveGlobalReferenceValue(new GlobalReferenceValeExam { id_exam = exam, reference_value = "Ver tabla" }));
        // A second save replaces the first, so the exam keeps one text.
        await Exam(s => s.SaveGlobalReferenceValue(new GlobalReferenceValeExam { id_exam = exam, reference_value = "Ver tabla anexa" }));
        Assert.Equal("Ver tabla anexa", (await Exam(s => s.GlobalReferenceValue(exam))).reference_value);
        await NotFound(() => Exam(s => s.SaveGlobalReferenceValue(new GlobalReferenceValeExam { id_exam = -1 })));
    }

    [Fact]
    public async Task TextAlerts()
    {
        var (exam, method) = await NewExam("ta");
        var (type, precoded) = await NewPrecoded("TA");
        var a = await NewAnalytes(exam, method, type, precoded);
        var text = a["Observaciones"].id_analyte;
        // Observaciones' range has no gender, hence the "Indistinto" label.
        var alert = Assert.Single(await Exam(s => s.GetAnalyteTextAlertsByIdAnalyte(text)));
        Assert.Equal(("Revisar muestra", "ENZIMATICO // Indistinto"), (alert.text, alert.age_gender_range_format));
        // A range that has a text alert reports text reference values.
        Assert.True(Assert.Single(await Exam(s => s.ListAnalyteAgeGenderRangeFromAnalyte(text))).text_reference_values);
        Assert.Equal("Revisar muestra", Assert.Single(await Exam(s => s.GetAnalytesTextAlertsByAgeGender(alert.id_analyte_age_gender_range))).text_alert);
        // An analyte id that does not exist gives an empty list.
        Assert.Empty(await Exam(s => s.GetAnalyteTextAlertsByIdAnalyte(-1)));

        // alerts of an analyte's text options carry the option's value
        var option = await Add(new AnalyteOption { id_analyte = text, value = "TURBIO" });
        await Add(new AnalyteTextAlert { id_analyte_age_gender_range = alert.id_analyte_age_gender_range, id_analyte_option = option.id_analyte_option, text = "Repetir", is_active = true });
        // Only the option-bound alert comes back, even though the range also holds "Revisar
        // muestra", and it carries the option's value.
        var byOption = Assert.Single(await Exam(s => s.GetAnalyteTextAlerts(text)));
        Assert.Equal(("Repetir", "TURBIO"), (byOption.text, byOption.value));

        await Exam(s => s.DeleteAnalyteTextAlert((int)alert.id_analyte_text_alert!));
        // Deleting the first alert leaves the option-bound one listed for the same range.
        Assert.Equal("Repetir", Assert.Single(await Exam(s => s.GetAnalytesTextAlertsByAgeGender(alert.id_analyte_age_gender_range))).text_alert);
        await NotFound(() => Exam(s => s.DeleteAnalyteTextAlert(-1)));
    }

    /// <summary>Complex analytes, formulas (a formula that fails validation among them) and the number format of captured results.</summary>
    [Fact]
    public async Task Formulas()
    {
        var (exam, method) = await NewExam("fx");
        var (type, precoded) = await NewPrecoded("FX");
        var a = await NewAnalytes(exam, method, type, precoded);
        // Type 7 is the complex type, and its formula uses a for Glucosa and b for Antigeno.
        await Exam(s => s.CreateOrUpdateAnalytes(new() { new() { id_analyte = -1, id_analyte_group = 0, id_exam = exam, name = "Indice", id_type_analyte = 7, integers = 2, decimals = 2, replace = false, compute = "a/b",
            complex_value_analytes = new() { new() { id_analyte = a["Glucosa"].id_analyte, variable = "a" }, new() { id_analyte = a["Antigeno"].id_analyte, variable = "b" } } } }));
        var index = (await factory.Data(db => Task.FromResult(db.Analytes.Single(x => x.name == "Indice" && x.id_exam == exam)))).id_analyte;
        var data = await Exam(s => s.GetDataAnalyteComplex(index));
        // list_analytes is keyed by analyte id and gives each analyte's variable.
        Assert.Equal(("a/b", "a", "b"), (data.formula, data.list_analytes[a["Glucosa"].id_analyte], data.list_analytes[a["Antigeno"].id_analyte]));
        var compute = await Exam(s => s.GetAnalyteComplex(index));
        Assert.Equal(new[] { "Antigeno", "Glucosa" }, compute.complexValueAnalytes!.Select(x => x.name).OrderBy(x => x));
        // With a = 9 and b = 3, the formula a/b is valid and gives 3.
        compute.complexValueAnalytes!.ForEach(v => v.valor = v.variable == "a" ? 9 : 3);
        // .Result waits on the call synchronously, and "is var c" names the result so its two
        // fields can form one tuple.
        Assert.Equal((true, 3d), factory.Call<IExamService, ResultValidateCompute>(s => Task.FromResult(s.ValidarFormulaComplex(compute))).Result is var c ? (c.validacion, c.result) : default);

        ResultValidateCompute Validate(string formula) => factory.Call<IExamService, ResultValidateCompute>(s => Task.FromResult(s.ValidarFormula(new ComputeViewModel { formula = formula }))).Result;
        // Functions such as Pow are accepted, while an unbalanced parenthesis fails validation.
        Assert.True(Validate("Pow(x, 2) + 1").validacion);
        Assert.False(Validate("x * (").validacion);
        // only arithmetic: other types and namespaces are out of reach
        Assert.False(Validate("System.IO.File.Exists(\"appsettings.json\")").validacion);
        // The variable c has no value, so the formula is invalid.
        Assert.False(factory.Call<IExamService, ResultValidateCompute>(s => Task.FromResult(s.ValidarFormulaComplex(new ComputeViewModel { formula = "a + c", complexValueAnalytes = new() { new() { variable = "a", valor = 1 } } }))).Result.validacion);
        // Sqrt(16) + 1 gives 5.
        Assert.Equal(5d, await Exam(s => Task.FromResult(s.EjecutarFormula("Sqrt(x) + 1", 16))));
        // From 1 to 3 in steps of 1, x takes 1, 2 and 3 with both ends included, giving 2, 4 and
        // 6.
        Assert.Equal(new[] { 2d, 4d, 6d }, (await Exam(s => Task.FromResult(s.TestearFormula(new TestComputeViewModel { formula = "x * 2", init_range = 1, end_range = 3, increment = 1 })))).Select(r => r.result));
        // With a single value and no range set, exactly one result is returned: 5 * 2 = 10.
        Assert.Equal(10d, Assert.Single(await Exam(s => Task.FromResult(s.TestearFormula(new TestComputeViewModel { formula = "x * 2", value = 5 })))).result);
        Assert.Contains("Sqrt", await Exam(s => Task.FromResult(s.GetFuncionesFormula())));

        // a captured number keeps the analyte's first integer and decimal digits (here 3 and 1)
        var analytes = await factory.Data(db => Task.FromResult(db.Analytes.Where(x => x.id_analyte == a["Glucosa"].id_analyte).Select(x => new { x, x.AnalyteNumber, x.TypeAnalyte }).ToList().Select(x => x.x).ToList()));
        // The captured value is built in memory and never saved, and it is passed to
        // GetExamsAnalytes with empty lists for everything else.
        var captured = new WorkOrderExamAnalyte { id_analyte = analytes[0].id_analyte, number = 1234.567f, WorkOrderExamResult = new() { id_work_order_exam = 1, id_app_code_method = method, Exam = new() { is_simple = true } } };
        var capture = Assert.Single(await Exam(s => s.GetExamsAnalytes(exam, 1, true, new(), analytes, new() { captured }, new(), new(), new(), new())));
        // The value 1234.567 has four integer digits, one more than Glucosa's 3. The stored 123.5
        // equals 123.4567 rounded to one decimal.
        Assert.Equal((true, 123.5f), (capture.isCaptured, capture.capture.number));
    }

    [Fact]
    public async Task PrecodedTexts()
    {
        // The type starts with one text, "claro", from NewPrecoded.
        var (type, first) = await NewPrecoded("COLOR");
        Task<T> Texts<T>(Func<IPrecodedTextService, Task<T>> call) => factory.Call(call);
        var second = await Texts(s => s.Create(new PText.CreateViewModel { id_type_precoded_text = type, text = "turbio" }));
        // The id in this listing is the text's place in its type, 1 and 2 in creation order, not
        // its primary key.
        Assert.Equal(new[] { ("claro", 1), ("turbio", 2) }, (await Texts(s => s.ListOrderPrecodedText(type))).Select(x => (x.title, x.id)));
        // The posted list gives the new order, with turbio first.
        await factory.Call<IPrecodedTextService>(s => s.UpdateListOrderPrecodedText(type, new() { new() { id_precoded_text = second.id_precoded_text }, new() { id_precoded_text = first } }));
        Assert.Equal(new[] { "turbio", "claro" }, (await Texts(s => s.GetFromTypePrecodedText(type))).Select(x => x.text));
        // An unknown type and an empty list for an existing type both report not found.
        await NotFound(() => factory.Call<IPrecodedTextService>(s => s.UpdateListOrderPrecodedText(0, new())));
        await NotFound(() => factory.Call<IPrecodedTextService>(s => s.UpdateListOrderPrecodedText(type, new())));
        // texts are compared in lower case
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IPrecodedTextService>(s => s.Update(new PText.UpdateViewModel { id_precoded_text = second.id_precoded_text, id_type_precoded_text = type, text = "CLARO" })));
        // "Turbio" is accepted even though it matches the text's own current value once
        // lower-cased.
        await factory.Call<IPrecodedTextService>(s => s.Update(new PText.UpdateViewModel { id_precoded_text = second.id_precoded_text, id_type_precoded_text = type, text = "Turbio" }));
        Assert.Contains(await Texts(s => s.List()), x => x.text == "Turbio" && x.type_name == "COLOR");
        await NotFound(() => factory.Call<IPrecodedTextService>(s => s.Update(new PText.UpdateViewModel { id_precoded_text = -1, text = "x" })));

        // the texts a precoded analyte offers: its type's texts, and the ones made available to it
        var (exam, method) = await NewExam("pt");
        // Aspecto gets the COLOR type and "claro" as its available text.
        var a = await NewAnalytes(exam, method, type, first);
        var aspect = a["Aspecto"].id_analyte;
        // An analyte's texts are its type's texts in the order set above, with the renamed
        // "Turbio" first.
        Assert.Equal(new[] { "Turbio", "claro" }, (await Exam(s => s.GetPrecodedTexts(aspect))).Select(x => x.text));
        Assert.Equal("claro", Assert.Single(await Exam(s => s.GetAvailablesPrecodedText(aspect))).text);
        // CreateOrUpdateAvailables is keyed by the analyte-to-text link row, which is read here
        // directly.
        var link = await factory.Data(db => Task.FromResult(db.AnalytePrecodedTexts.Single(x => x.id_analyte == aspect)));
        // The posted list replaces the available texts, leaving only Turbio.
        await Exam(s => s.CreateOrUpdateAvailables(new CreateOrUpdateAvailable { id_analyte_precoded_text = link.id_analyte_precoded_text, list_availables = new() { new() { id_precoded_text = second.id_precoded_text } } }));
        Assert.Equal("Turbio", Assert.Single(await Texts(s => s.ListPrecodedTextFromAnalyte(aspect))).text);
        // IPrecodedTextService offers the same operation, and it sets the list back to "claro".
        await factory.Call<IPrecodedTextService>(s => s.CreateOrUpdateAvailables(new CreateOrUpdateAvailable { id_analyte_precoded_text = link.id_analyte_precoded_text, list_availables = new() { new() { id_precoded_text = first } } }));
        Assert.Equal("claro", Assert.Single(await Exam(s => s.GetAvailablesPrecodedText(aspect))).text);
        // Glucosa has no precoded link, so it has no texts.
        Assert.Empty(await Texts(s => s.ListPrecodedTextFromAnalyte(a["Glucosa"].id_analyte)));

        await factory.Call<IPrecodedTextService>(s => s.Delete(second.id_precoded_text));
        // A text that was already deleted reports not found.
        await NotFound(() => factory.Call<IPrecodedTextService>(s => s.Delete(second.id_precoded_text)));
    }

    /// <summary>A work order with the exam, its result row and one captured value of the analyte.</summary>
    private async Task<(WorkOrderExam woe, WorkOrderExamAnalyte value)> Capture(int exam, int analyte, int sampling)
    {
        var line = await Add(new CommercialLine { short_name = "L", long_name = "LAB", rfc = "R", theme_color = "#000" });
        var branch = await Add(new Branch { name = "MATRIZ", code = "M", id_commercial_line = line.id_commercial_line, State = new State { name = "S" }, number_phone = "1", email = "e", address = "a", colony = "c", url = "u", name_responsible = "r", status = "A" });
        var order = await Add(new WorkOrder { nim = "N" + analyte, id_branch = branch.id_branch, IncomeType = new IncomeType { name = "MOSTRADOR" }, User = new Kernel.Entities.Security.User { username = "u" + analyte }, status = new Status { name = "NUEVA" } });
        var woe = await Add(new WorkOrderExam { id_work_order = order.id_work_order, id_exam = exam });
        var result = await Add(new WorkOrderExamResult { id_exam = exam, id_work_order_exam = woe.id_work_order_exam });
        // The value is 95 and is tagged with the sampling time that the curve in CommentsAndCurves
        // matches on.
        var value = await Add(new WorkOrderExamAnalyte { id_work_order_exam_result = result.id_work_order_exam_result, id_analyte = analyte, number = 95, number_sampling = sampling });
        return (woe, value);
    }

    [Fact]
    public async Task CommentsAndCurves()
    {
        var (exam, method) = await NewExam("cm");
        var (type, precoded) = await NewPrecoded("CM");
        var glu = (await NewAnalytes(exam, method, type, precoded))["Glucosa"].id_analyte;
        var comment = new AnalytesCaptureComments { id_exam = exam, id_analyte = glu, comment = "Muestra lipemica" };
        // With no captured result yet, the comment is refused as not found, with its own message.
        Assert.Equal("Aun no hay un resultado", (await NotFound(() => Exam(s => s.SaveCommentByAnalyte(comment)))).Message);
        var (woe, value) = await Capture(exam, glu, 30);
        comment.id_work_order_exam = woe.id_work_order_exam;
        var chart = new AnalyteSavePrintChart { id_exam = exam, id_work_order_exam = woe.id_work_order_exam, id_analyte = glu, print_chart = true };
        // only a released (validated) value takes a comment or a chart
        Assert.Equal("Aun no se ha liberado el resultado", (await NotFound(() => Exam(s => s.SaveAnalytePrinChart(chart)))).Message);
        // Validation is marked by hand, setting the date and the order's user on the value row.
        await factory.Data(async db => { var v = await db.WorkOrderExamAnalyte.FindAsync(value.id_work_order_exam_analyte); v!.date_validation = DateTime.Now; v.id_user_validation = (await db.WorkOrder.FindAsync(woe.id_work_order))!.id_user; return await db.SaveChangesAsync(); });
        await Exam(s => s.SaveCommentByAnalyte(comment));
        await Exam(s => s.SaveAnalytePrinChart(chart));
        var saved = await factory.Data(db => db.WorkOrderExamAnalyte.FindAsync(value.id_work_order_exam_analyte).AsTask());
        // Both the comment and the chart flag are stored on the captured value row.
        Assert.Equal(("Muestra lipemica", true), (saved!.comments, saved.print_chart));

        // a curve: one capture per analyte and sampling time
        var curve = await Exam(s => s.GetAnalytesFromCurve(exam, woe.id_work_order_exam, true, new() { new() { time = new() { value = "30" } }, new() { time = new() { value = "60" } } }, new(), new() { new() { id_analyte = glu, name = "Glucosa" } }));
        Assert.Equal(new[] { ("30", true), ("60", false) }, curve.Select(c => (c.sub_id!, c.isCaptured)));
        Assert.Equal(95f, curve[0].capture.number);
    }
}

/// <summary>The age and gender ranges of an analyte served from Redis (ConnectionStrings:RedisCache).</summary>
public class AnalyteRedisTests : IClassFixture<KernelFactory>
{
    private readonly KernelFactory factory;

    public AnalyteRedisTests(KernelFactory factory)
    {
        // The factory's configuration is given a Redis connection, so the service's range listing
        // goes through the cache and IConnectionMultiplexer can be resolved.
        factory.Settings["ConnectionStrings:RedisCache"] = "127.0.0.1:6379";
        this.factory = factory;
    }

    [Fact]
    public async Task RangesFromCache()
    {
        // The helpers of AnalyteTests are reused on this factory.
        var helper = new AnalyteTests(factory);
        var (exam, method) = await helper.NewExam("rd");
        var (type, precoded) = await helper.NewPrecoded("RD");
        var glu = (await helper.NewAnalytes(exam, method, type, precoded))["Glucosa"].id_analyte;
        var cache = factory.Services.GetRequiredService<IConnectionMultiplexer>().GetDatabase();
        var key = "AnalyteAgeGenderRangesFromAnalyte-" + glu;
        // The key is cleared first, so the first List reads the database and fills the cache.
        cache.KeyDelete(key);
        Task<IEnumerable<AnalyteAgeGenderRangeViewModel>> List() => factory.Call<IExamService, IEnumerable<AnalyteAgeGenderRangeViewModel>>(s => s.ListAnalyteAgeGenderRangeFromAnalyte(glu));
        var range = Assert.Single(await List());
        // After the delete, the database no longer lists the range as active.
        await factory.Call<IExamService>(s => s.DeleteAnalyteAgeGenderRange(range.id_analyte_age_gender_range!.Value));
        // for five minutes the list comes from the cache, deleted range included
        Assert.Equal(range.id_analyte_age_gender_range, Assert.Single(await List()).id_analyte_age_gender_range);
        // Once the key is dropped, the next List reads the database again and finds no active
        // range.
        cache.KeyDelete(key);
        Assert.Empty(await List());
    }
}
