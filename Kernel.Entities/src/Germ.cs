/*
 * Named germ row, keyed on id_germ and exposed as Germs.
 */
namespace Kernel.Entities.Configuration
{
    public class Germ
    {
        public int id_germ { get; set; }
        public string? name { get; set; }
    }
}
