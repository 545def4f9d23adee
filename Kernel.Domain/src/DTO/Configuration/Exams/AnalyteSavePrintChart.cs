/*
 * Carries the print_chart flag for one analyte of one exam within a work order exam.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;
public class AnalyteSavePrintChart
{
    public int id_work_order_exam { get; set; }
    public int id_exam { get; set; }
    public int id_analyte { get; set; }
    public bool print_chart { get; set; }
}
