/*
 * Stores a factor between two Unit rows, named by id_unit_from and id_unit_to. Both ids are
 * non-nullable, so each conversion needs both units.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class UnitConversion : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_unit_conversion { get; set; }
        [Required]
        public int id_unit_from { get; set; }
        [Required]
        public int id_unit_to { get; set; }
        [Required]
        public double conversion_factor { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }


        // RELATIONS
        [ForeignKey("id_unit_from")]
        public Unit UnitFrom { get; set; }

        /// <summary>
        /// Two navigations target Unit, so the ForeignKey attributes are what tie UnitFrom and
        /// UnitTo to their own ids.
        /// </summary>
        [ForeignKey("id_unit_to")]
        public Unit UnitTo { get; set; }
    }
}
