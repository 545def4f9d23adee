using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Rate
    {
        public int id_rate { get; set; }
        public bool default_rate { get; set; }
        /// <summary>
        /// id_branch is nullable and has no navigation, unlike id_commercial_line and id_type_rate
        /// below.
        /// </summary>
        public int? id_branch { get; set; }
        public int? id_commercial_line { get; set; }
        public string? name { get; set; }
        public int? id_type_rate { get; set; }

        [ForeignKey("id_commercial_line")] public CommercialLine? CommercialLine { get; set; }
        [ForeignKey("id_type_rate")] public TypeRate? TypeRates { get; set; }
    }
}
