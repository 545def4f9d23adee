/*
 * Links an analyte to a unit. Neither key has [Required], but both are non-nullable ints, so EF
 * Core maps them as required columns that hold 0 when unset.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AnalyteFreeText: ICreate, IUpdate, ISoftDelete
    {
        public int id_analyte_free_text { get; set; }
        public int id_analyte { get; set; }
        public int id_unit { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_analyte")]
        public Analyte Analyte { get; set; }
        [ForeignKey("id_unit")]
        public Unit Unit { get; set; }
    }
}
