/*
 * Catalog row pairing a code and a name with a decimal price.
 */
namespace Kernel.Entities.Configuration
{
    public class Additional
    {
        public int id_additional { get; set; }
        public string? code { get; set; }
        public string? name { get; set; }
        public decimal price { get; set; }
    }
}
