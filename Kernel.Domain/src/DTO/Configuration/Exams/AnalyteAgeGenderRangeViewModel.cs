/*
 * Describes one age and gender range of an analyte under an exam method: the method and gender,
 * the span in days, which kinds of reference data it offers, and a preformatted label. Null
 * days_from or days_to leaves that bound unset.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;
public class AnalyteAgeGenderRangeViewModel
{
    public int? id_analyte_age_gender_range { get; set; }
    public int id_exam_method { get; set; }
    public int id_method { get; set; }
    public int? id_app_code_method { get; set; }
    public int? id_gender { get; set; }
    public int? days_from { get; set; }
    public int? days_to { get; set; }
    public bool reference_values { get; set; }
    public bool precoded_text { get; set; }
    public bool text_reference_values { get; set; }
    public string? machine_model { get; set; }
    public bool status { get; set; }
    public string? format_age_gender_range { get; set; }
}
