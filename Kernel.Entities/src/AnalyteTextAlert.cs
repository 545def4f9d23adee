/*
 * Attaches an alert text to one age and gender range, with an optional analyte option and a
 * nullable is_active flag.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AnalyteTextAlert: ICreate, IUpdate, ISoftDelete
    {
        public int id_analyte_text_alert { get; set; }
        public int id_analyte_age_gender_range { get; set; }
        public string text { get; set; }
        public bool? is_active { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_analyte_age_gender_range")]
        public AnalyteAgeGenderRange AnalyteAgeGenderRange { get; set; }
        /// <summary>
        /// Because this key is nullable, the AnalyteOption relationship is optional and its
        /// navigation is null when no option is set.
        /// </summary>
        public int? id_analyte_option { get; set; }
        [ForeignKey("id_analyte_option")]
        public AnalyteOption? AnalyteOption { get; set; }
    }
}
