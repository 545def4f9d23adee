/*
 * Names a group of analytes within one exam, ordered by a required position, with a separate
 * nullable position_print for printed output. It declares no navigation properties, so its exam
 * cannot be included from here.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration
{
    public class AnalyteGroup: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_analyte_group { get; set; }
        [Required]
        public int id_exam { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public int position { get; set; }
        public int? position_print { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

    }
}
