/*
 * Holds one numeric interval of an analyte range, bounded by the doubles from and to. It can be
 * narrowed by gender and by a days span, and labelled with free text or a precoded text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AnalyteNumberRange: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_analyte_number_range { get; set; }
        [Required]
        public int id_analyte_range { get; set; }
        public int? id_gender { get; set; }
        public int? id_precoded_text { get; set; }
        /// <summary>
        /// [Required] has no validation effect on a double, which always has a value, so 0.0 is
        /// accepted when from is left unset.
        /// </summary>
        [Required]
        public double from { get; set; }
        [Required]
        public double to { get; set; }
        public string? text { get; set; }
        public int? days_from { get; set; }
        public int? days_to { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_precoded_text")]
        public PrecodedText? PrecodedText { get; set; }
    }
}
