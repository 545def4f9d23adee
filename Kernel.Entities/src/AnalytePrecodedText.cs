/*
 * Assigns a precoded-text type to an analyte. AnalytePrecodedTextAvailable rows refer to this
 * pairing through id_analyte_precoded_text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AnalytePrecodedText: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_analyte_precoded_text { get; set; }
        [Required]
        public int id_analyte { get; set; }
        [Required]
        public int id_type_precoded_text { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// Both keys are non-nullable ints, so EF Core treats both relationships as required.
        /// </summary>
        [ForeignKey("id_analyte")]
        public Analyte Analyte { get; set; }
        [ForeignKey("id_type_precoded_text")]
        public TypePrecodedText TypePrecodedText { get; set; }
    }
}
