using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Rack
    {
        public int id_rack { get; set; }
        public string? code { get; set; }
        public string? name { get; set; }
        public int slots { get; set; }

        /// <summary>
        /// ForeignKey here names RackAvailable.id_rack, the key on the child rows.
        /// </summary>
        [ForeignKey("id_rack")] public ICollection<RackAvailable>? racks_available { get; set; }
    }
}
