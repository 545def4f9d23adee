/*
 * Lists an analyte for selection by id, with name, code and a combined name_code.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;

public class AnalyteAvailableViewModel
{
    public int id_analyte { get; set; }
    public string? name_code { get; set; }
    public string? name { get; set; }
    public string? code { get; set; }
}
