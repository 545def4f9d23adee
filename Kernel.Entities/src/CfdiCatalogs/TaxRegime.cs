/*
 * Describes a tax regime catalog record with code and name, two flags for whether it applies to
 * physical and to moral persons, an optional version string, and timestamps.
 */
using System.ComponentModel.DataAnnotations;


namespace Kernel.Entities.Configuration.CfdiCatalogs
{
    public class TaxRegime : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_tax_regime { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }
        public bool physical_person { get; set; }
        public bool moral_person { get; set; }
        public string? version { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
