/*
 * Catalog row with an identifier and an optional name.
 */
namespace Kernel.Entities.Configuration
{
    public class Device
    {
        public int id_device { get; set; }
        public string? name { get; set; }
    }
}
