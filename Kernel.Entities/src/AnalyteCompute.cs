/*
 * Holds one compute string for an analyte number, linked through id_analyte_number; AnalyteNumber
 * reaches it back through its AnalyteCompute navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AnalyteCompute: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_analyte_compute { get; set; }
        /// <summary>
        /// [Required] on a non-nullable int never fails validation, so a zero key still passes it.
        /// </summary>
        [Required]
        public int id_analyte_number { get; set; }
        [Required]
        public string compute { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
        [ForeignKey("id_analyte_number")]
        public AnalyteNumber? AnalyteNumber { get; set; }
    }
}
