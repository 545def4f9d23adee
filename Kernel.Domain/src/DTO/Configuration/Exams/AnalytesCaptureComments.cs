/*
 * Carries a free-text comment for one analyte of one exam within a work order exam.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;

public class AnalytesCaptureComments
{
    public int id_work_order_exam { get; set; }
    public int id_exam { get; set; }
    public int id_analyte { get; set; }
    public string? comment { get; set; }
}
