/*
 * Stores six numeric thresholds for one age and gender range, running from low_alert through
 * normal_min and normal_max up to high_alert. The class does not check that the values ascend.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AnalyteNumberAlert: ICreate, IUpdate, ISoftDelete
    {
        public int id_analyte_number_alert { get; set; }
        public int id_analyte_age_gender_range { get; set; }
        public double low_alert { get; set; }
        public double low { get; set; }
        public double normal_min { get; set; }
        public double normal_max { get; set; }
        public double high { get; set; }
        public double high_alert { get; set; }
        /// <summary>
        /// is_active is a nullable bool, so it has three states: true, false and null.
        /// </summary>
        public bool? is_active { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_analyte_age_gender_range")]
        public AnalyteAgeGenderRange AnalyteAgeGenderRange { get; set; }
    }
}
