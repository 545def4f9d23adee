/*
 * Binds an analyte id to a variable name and a numeric valor, plus display names.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;
public class ComplexValueAnalyteViewModel
{
    public int id_analyte { get; set; }
    public string? variable { get; set; }
    public double valor { get; set; }
    public string? name_code { get; set; }
    public string? name { get; set; }
    public string? code { get; set; }
}
