/*
 * A preparation option for a transport type, with a name and an abbreviation. The required
 * id_type_transport is the key of the TypeTransport navigation.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class PreparationTypeTransport
    {
        public int id_preparation_type_transport { get; set; }
        public string? abbreviation { get; set; }
        public int id_type_transport { get; set; }
        public string? name { get; set; }

        [ForeignKey("id_type_transport")] public TypeTransport? TypeTransport { get; set; }
    }
}
