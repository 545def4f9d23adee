/*
 * Describes a unit-of-measure catalog record with code and name, tied to a unit type through a
 * required key, plus the shared timestamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Kernel.Entities.Configuration.CfdiCatalogs
{
    public class CfdiUnits : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_unit { get; set; }
        [Required]
        public int id_type_unit { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// Loaded through id_type_unit, which cannot be null.
        /// </summary>
        [ForeignKey("id_type_unit")]
        public TypeUnits? TypeUnit { get; set; }
    }
}
