using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Transports;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Xunit;

namespace Kernel.Tests;

/// <summary>Issue 9: the exam catalog, through the program's own services.</summary>
public class ExamCatalogTests : IClassFixture<KernelFactory>
{
    private readonly KernelFactory factory;

    public ExamCatalogTests(KernelFactory factory) => this.factory = factory;

    private Task<T> Add<T>(T entity) where T : class => factory.Data(async db => { db.Add(entity); await db.SaveChangesAsync(); return entity; });

    /// <summary>An exam on a fresh section, specimen and provenance, made through ExamService.Create.</summary>
    private async Task<DetailViewModel> NewExam(string code, decimal cost = 10, Section? section = null)
    {
        section ??= await Add(new Section { name = "QUIMICA " + code, abbreviation = "QC", enable_reception = true });
        var specimen = await Add(new Specimen { name = "SUERO", abbreviation = "SU" });
        var provenance = await Add(new SpecimenProvenance { name = "VENOSA", abbreviation = "VE" });
        return await factory.Call<IExamService, DetailViewModel>(s => s.Create(new CreateViewModel
        {
            id_section = section.id_section, id_specimen = specimen.id_specimen, id_specimen_provenance = provenance.id_specimen_provenance,
            code = code, alias = "alias " + code, name = "glucosa " + code, abbreviation = code, cost = cost, is_simple = true,
            list_prices = new(), list_transports = new()
        }));
    }

    [Fact]
    public async Task Exams()
    {
        var exam = await NewExam("glu");
        Assert.Equal("GLUCOSA GLU (GLU)", exam.name_code);
        // same name or code again → conflict
        await Assert.ThrowsAsync<KernelConflictException>(() => NewExam("glu"));
        var read = await factory.Call<IExamService, ExamViewModel>(s => s.GetExam(exam.id_exam));
        Assert.Equal("QUIMICA glu", read.name_section);
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IExamService, ExamViewModel>(s => s.GetExam(-1, true)));
    }
}
