/*
 * Sets the integer and decimal digit counts for an analyte's numeric result, with an optional unit
 * and an optional target unit. Each analyte number can own one AnalyteCompute and one
 * AnalyteRange, and both of those point back by id_analyte_number.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AnalyteNumber: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_analyte_number { get; set; }
        [Required]
        public int id_analyte { get; set; }
        [Required]
        public int integers { get; set; }
        [Required]
        public int decimals { get; set; }
        public int? id_unit { get; set; }
        public int? id_unit_to { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        public virtual AnalyteCompute? AnalyteCompute { get; set; }
        public virtual AnalyteRange? AnalyteRange { get; set; }
        [ForeignKey("id_analyte")]
        public Analyte Analyte { get; set; }
        [ForeignKey("id_unit")]
        public Unit? Unit { get; set; }
        /// <summary>
        /// Unit and UnitTo both target Unit, so each navigation names its own column here, which
        /// lets EF Core tell the two relationships apart.
        /// </summary>
        [ForeignKey("id_unit_to")]
        public Unit? UnitTo { get; set; }
    }
}
