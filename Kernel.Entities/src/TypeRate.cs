namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Lookup with an id, a name and an abbreviation.
    /// </summary>
    public class TypeRate
    {
        public int id_type_rate { get; set; }
        public string? name { get; set; }
        public string? abbreviation { get; set; }
    }
}
