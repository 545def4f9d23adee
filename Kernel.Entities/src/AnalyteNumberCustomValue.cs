/*
 * Maps a numeric span, from to to, within an analyte range and an age and gender range to a
 * display text, an optional precoded text and an alert flag.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AnalyteNumberCustomValue : ICreate, IUpdate, ISoftDelete
    {
        public int id_analyte_number_custom_value { get; set; }
        /// <summary>
        /// id_analyte_range has no navigation property here, unlike the age-gender range and
        /// precoded text keys.
        /// </summary>
        public int id_analyte_range { get; set; }
        public int id_analyte_age_gender_range { get; set; }
        public int? id_precoded_text { get; set; }
        public string text { get; set; }
        public double from { get; set; }
        public double to { get; set; }
        public bool alert { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_precoded_text")]
        public PrecodedText? PrecodedText { get; set; }
        [ForeignKey("id_analyte_age_gender_range")]
        public AnalyteAgeGenderRange AnalyteAgeGenderRange { get; set; }
    }
}
