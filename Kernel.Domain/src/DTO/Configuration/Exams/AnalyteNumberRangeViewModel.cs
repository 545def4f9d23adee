/*
 * Maps a numeric span of an analyte's result, from one value to another, onto a text or precoded
 * text within an age and gender range. from, to, days_from and days_to are not nullable, so
 * omitted values read as 0.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;

public class AnalyteNumberRangeViewModel
{
    public int? id_analyte_number_custom_value { get; set; }
    public int? id_analyte_range { get; set; }
    public int? id_analyte_age_gender_range { get; set; }
    public int? id_precoded_text { get; set; }
    public string? text { get; set; }
    public double from { get; set; }
    public double to { get; set; }
    public string? name_precoded_text { get; set; }
    public bool edited { get; set; }
    public string? age_gender_range_format { get; set; }
    public string? text_format { get; set; }
    public int days_from { get; set; }
    public int days_to { get; set; }
}
