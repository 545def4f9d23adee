/*
 * Configuration row that ties an exam method, and optionally an app-code method and an analyte
 * number, to a gender and a span of days. AnalyteNumberAlert, AnalyteNumberCustomValue and
 * AnalyteTextAlert rows point back to it through id_analyte_age_gender_range.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AnalyteAgeGenderRange: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_analyte_age_gender_range { get; set; }
        /// <summary>
        /// [Required] on this nullable int makes EF Core map a non-null column and makes validation
        /// reject null, even though the CLR type still allows null.
        /// </summary>
        [Required]
        public int? id_exam_method { get; set; }
        public int? id_app_code_method { get; set; }
        public int? id_analyte_number { get; set; }
        public int? id_analyte { get; set; }
        public int? id_gender { get; set; }
        public int? days_from { get; set; }
        public int? days_to { get; set; }
        public bool? is_active { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_analyte_number")]
        public AnalyteNumber? AnalyteNumber { get; set; }
        [ForeignKey("id_exam_method")]
        public ExamMethod ExamMethod { get; set; }
        [ForeignKey("id_app_code_method")]
        public AppCodeMethod? AppCodeMethod { get; set; }
    }
}
