/*
 * Sets the range behaviour of one analyte number: required replace and auto_select flags, an
 * optional precoded-text type and an optional print interpretative data id. Its alert texts load
 * through the AnalyteRangeAlertText collection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AnalyteRange: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_analyte_range { get; set; }
        [Required]
        public int id_analyte_number { get; set; }
        public int? id_type_precoded_text { get; set; }
        [Required]
        public bool replace { get; set; }
        [Required]
        public bool auto_select { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_analyte_number")]
        public AnalyteNumber AnalyteNumber { get; set; }
        [ForeignKey("id_type_precoded_text")]
        public TypePrecodedText? TypePrecodedText { get; set; }
        public int? id_print_interpretative_data { get; set; }
        /// <summary>
        /// On a collection navigation, [ForeignKey] names the key on the dependent type, so each
        /// AnalyteRangeAlertText row carries id_analyte_range.
        /// </summary>
        [ForeignKey("id_analyte_range")] public List<AnalyteRangeAlertText>? AnalyteRangeAlertText { get; set; }
    }
}
