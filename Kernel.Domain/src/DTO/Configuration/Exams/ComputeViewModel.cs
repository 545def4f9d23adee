/*
 * Groups a formula string, a numeric value and the analyte variables it lists.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;

public class ComputeViewModel
{
    public string? formula { get; set; }
    public double value { get; set; }
    public List<ComplexValueAnalyteViewModel>? complexValueAnalytes { get; set; }
}
