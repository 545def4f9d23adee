/*
 * Analyte definition of an exam, holding its codes, unit, position, print and display flags, and
 * links to its value-type rows, a reference analyte, a group, a section and profile analytes.
 * Navigations with a ForeignKey attribute load through the named id column; AnalyteFreeText,
 * AnalyteNumber, AnalytePrecodedText and ComplexAnalyteCompute have no attribute.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Analyte
    {
        public int id_analyte { get; set; }
        public string? abbreviation { get; set; }
        public string? app_code_alt { get; set; }
        public string? cie10 { get; set; }
        public string? code { get; set; }
        public string? code_alt { get; set; }
        public string? code_loinc { get; set; }
        public int? id_analyte_group { get; set; }
        public int? id_analyte_references { get; set; }
        /// <summary>
        /// id_exam is a non-nullable int, so every analyte belongs to exactly one exam; the other
        /// link ids in this block are nullable.
        /// </summary>
        public int id_exam { get; set; }
        public int? id_info_analyte { get; set; }
        public int? id_info_analyte_alt { get; set; }
        public int? id_mic_bacterium { get; set; }
        public int? id_type_analyte { get; set; }
        public int? id_type_analyte_alt { get; set; }
        public string? loinc_num_alt { get; set; }
        public string? method { get; set; }
        public string? name { get; set; }
        public int position { get; set; }
        /// <summary>
        /// position is always set, while position_print may be null.
        /// </summary>
        public int? position_print { get; set; }
        public bool print { get; set; }
        public bool print_bold_font { get; set; }
        public int print_format_transform { get; set; }
        public bool print_italics_font { get; set; }
        public bool print_underlined_font { get; set; }
        public bool required { get; set; }
        public bool? required_alt { get; set; }
        public bool result { get; set; }
        public string? rule { get; set; }
        public string? snomed { get; set; }
        public string? unit { get; set; }
        public bool visible { get; set; }
        public bool visible_in_print_report { get; set; }

        public AnalyteFreeText? AnalyteFreeText { get; set; }
        [ForeignKey("id_analyte_group")] public AnalyteGroup? AnalyteGroup { get; set; }
        public AnalyteNumber? AnalyteNumber { get; set; }
        public AnalytePrecodedText? AnalytePrecodedText { get; set; }
        /// <summary>
        /// AnalyteReference points back to Analyte itself through id_analyte_references, so one
        /// analyte row can reference another.
        /// </summary>
        [ForeignKey("id_analyte_references")] public Analyte? AnalyteReference { get; set; }
        public ComplexAnalyteCompute? ComplexAnalyteCompute { get; set; }
        [ForeignKey("id_exam")] public Exam? Exam { get; set; }
        [ForeignKey("id_info_analyte")] public InfoAnalyte? InfoAnalyte { get; set; }
        [ForeignKey("id_type_analyte")] public TypeAnalyte? TypeAnalyte { get; set; }
        /// <summary>
        /// Loinc is keyed by the string column loinc_num_alt, not by code_loinc.
        /// </summary>
        [ForeignKey("loinc_num_alt")] public Loinc? Loinc { get; set; }
        public int? id_analyte_section { get; set; }
        [ForeignKey("id_analyte_section")] public AnalyteSection? AnalyteSection { get; set; }
        public int? id_profile { get; set; }
        public int? id_profile_analyte { get; set; }
        /// <summary>
        /// Two ProfileAnalyte navigations use separate columns: id_profile_analyte feeds
        /// ProfielAnalyte and id_profile_analyte_reference feeds ProfielAnalyteReference.
        /// id_profile has no navigation.
        /// </summary>
        [ForeignKey("id_profile_analyte")] public ProfileAnalyte? ProfielAnalyte { get; set; }
        public int? id_profile_analyte_reference { get; set; }
        [ForeignKey("id_profile_analyte_reference")] public ProfileAnalyte? ProfielAnalyteReference { get; set; }
    }
}
