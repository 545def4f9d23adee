/*
 * Input for creating or editing an analyte: exam link, naming and codes, print settings,
 * precoded-text choices and number format, plus child lists of ranges, age and gender ranges,
 * computed-value variables, and numeric and text alerts. DataAnnotations attributes mark the exam,
 * name and print flag as required when the model is validated.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Exams;

public class CreateOrUpdateAnalyteViewModel
{
    /// <summary>
    /// Nullable, so the payload may omit it; nothing in this class tells a create apart from an
    /// update.
    /// </summary>
    public int? id_analyte { get; set; }
    public int? id_analyte_references { get; set; }
    /// <summary>
    /// On a non-nullable int, Required is met by the default 0, so a missing id_exam still passes
    /// validation.
    /// </summary>
    [Required]
    public int id_exam { get; set; }
    public int? id_analyte_group { get; set; }
    public string? name_analyte_group { get; set; }
    public int? id_type_analyte { get; set; }
    public int? id_info_analyte { get; set; }
    public int? id_mic_bacterium { get; set; }
    public string? loinc_num { get; set; }
    public string? app_code { get; set; }
    public string? code { get; set; }
    /// <summary>
    /// Required rejects null and, by default, empty strings.
    /// </summary>
    [Required]
    public string? name { get; set; }
    [Required]
    public bool print { get; set; }
    public bool? required { get; set; }
    public int? id_type_precoded_text { get; set; }
    public List<Kernel.Domain.DTO.Configuration.PrecodedTexts.ElementAnalytePrecodedText>? list_availables { get; set; }
    //Numbers
    public int? integers { get; set; }
    public int? decimals { get; set; }
    public int? id_unit { get; set; }
    public int? id_unit_to { get; set; }
    public string? compute { get; set; }
    public bool? replace { get; set; }
    public bool? auto_select { get; set; }
    
    public bool print_bold_font { get; set; } = false;
    public bool print_italics_font { get; set; } = false;
    public bool print_underlined_font { get; set; } = false;
    public int print_format_transform { get; set; } = 0;
    public bool? isSimple { get; set; }

    public List<AnalyteNumberRangeViewModel>? analyte_number_ranges { get; set; }
    public List<AnalyteAgeGenderRangeViewModel>? analyte_age_gender_ranges { get; set; }
    public List<ComplexValueAnalyteViewModel>? complex_value_analytes { get; set; }
    public List<AnalyteNumberAlertViewModel>? analyte_number_alerts { get; set; }
    public List<AnalyteTextAlertViewModel>? analyte_text_alerts { get; set; }
    
}
