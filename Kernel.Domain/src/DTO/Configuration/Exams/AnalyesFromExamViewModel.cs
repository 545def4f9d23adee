/*
 * Carries one analyte of an exam as a flat record: its own ids and codes, the ids and display
 * names of its group, type, units and precoded text, number format, print settings and coding
 * fields, plus its list of conditionals. Nullable ids let an analyte lack a unit, type or
 * reference without a placeholder value.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;
public class AnalyesFromExamViewModel
{
    public int id_analyte { get; set; }
    public int? id_analyte_references { get; set; }
    public int id_exam { get; set; }
    public int id_analyte_group { get; set; }
    public int? id_type_analyte { get; set; }
    public int? id_info_analyte { get; set; }
    public int? id_mic_bacterium { get; set; }
    public string? name { get; set; }
    public string? app_code { get; set; }
    public string? code { get; set; }
    public bool print { get; set; }
    public int position { get; set; }
    public int? position_print { get; set; }
    public bool? required { get; set; }
    /// <summary>
    /// The three font flags and print_format_transform start at false and 0, so a payload that
    /// omits them deserializes with these values.
    /// </summary>
    public bool print_bold_font { get; set; } = false;
    public bool print_italics_font { get; set; } = false;
    public bool print_underlined_font { get; set; } = false;
    public int print_format_transform { get; set; } = 0;
    public int? id_type_precoded_text { get; set; }
    public int? id_unit { get; set; }
    public int? id_unit_to { get; set; }
    public string? name_type_analyte { get; set; }
    public string? name_analyte_group { get; set; }
    public string? name_type_precoded_text { get; set; }
    public int? integers { get; set; }
    public int? decimals { get; set; }
    public string? name_unit { get; set; }
    public string? name_unit_to { get; set; }
    public string? compute { get; set; }
    public bool? replace { get; set; }
    public bool? auto_select { get; set; }
    public string? loinc_num { get; set; }
    public string? component { get; set; }
    public bool? is_analyte { get; set; }
    public bool? is_bacterium { get; set; }
    public string? rule { get; set; }
    public string? abbreviation { get; set; }
    public string? unit { get; set; }
    public string? method { get; set; }
    public string? code_loinc { get; set; }
    public string? cie10 { get; set; }
    public string? snomed { get; set; }
    /// <summary>
    /// Declared without an initializer, so it stays null until assigned; check for null before
    /// iterating.
    /// </summary>
    public List<Kernel.Domain.DTO.Configuration.Results.AnalyteConditionalsViewModel> conditional { get; set; }
}
