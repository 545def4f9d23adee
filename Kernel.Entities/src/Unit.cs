/*
 * Defines a measurement unit by name and abbreviation, both [Required]. UnitConversion refers to
 * it twice, as UnitFrom and UnitTo.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Unit : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_unit { get; set; }
        [Required]
        public string? unit { get; set; }
        [Required]
        public string? abbreviation { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
