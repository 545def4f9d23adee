namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Holds only an id and an optional name, with no timestamps.
    /// </summary>
    public class ReferenceType
    {
        public int id_reference_type { get; set; }
        public string? name { get; set; }
    }
}
