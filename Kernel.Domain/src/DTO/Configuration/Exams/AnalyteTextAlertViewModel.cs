/*
 * Describes a text alert for an analyte, tied to an age and gender range and optionally to an
 * option, a print setting and a profile, with lists of alert and profile texts.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;
public class AnalyteTextAlertViewModel
{
    /// <summary>
    /// Typed as BigInteger, unlike the long id of the numeric alert record.
    /// </summary>
    public System.Numerics.BigInteger? id_analyte_text_alert { get; set; }
    public int id_analyte_age_gender_range { get; set; }
    public string? text { get; set; }
    public string? age_gender_range_format { get; set; }
    public int? days_from { get; set; }
    public int? days_to { get; set; }
    public int? id_analyte_option { get; set; }
    public string? value { get; set; }
    public List<string>? alert_text { get; set; }
    public int? id_print_interpretative_data { get; set; }
    public int? id_profile { get; set; }
    public int id_analyte { get; set; }
    public List<string>? alert_profile { get; set; }
}
