/*
 * Holds numeric alert thresholds for one age and gender range: six doubles from low_alert to
 * high_alert around the normal_min to normal_max band. Nothing in this class checks their order.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;

public class AnalyteNumberAlertViewModel
{
    public long? id_analyte_number_alert { get; set; }
    public int id_analyte_age_gender_range { get; set; }
    public double low_alert { get; set; }
    public double low { get; set; }
    public double normal_min { get; set; }
    public double normal_max { get; set; }
    public double high { get; set; }
    public double high_alert { get; set; }
    public string? age_gender_range_format { get; set; }
    public int? days_from { get; set; }
    public int? days_to { get; set; }
}
