/*
 * Catalog row with an identifier and an optional name.
 */
namespace Kernel.Entities.Configuration
{
    public class Condition
    {
        public int id_condition { get; set; }
        public string? name { get; set; }
    }
}
