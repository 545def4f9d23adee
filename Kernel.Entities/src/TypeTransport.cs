namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Lookup with id, abbreviation, code and name; no timestamps.
    /// </summary>
    public class TypeTransport
    {
        public int id_type_transport { get; set; }
        public string? abbreviation { get; set; }
        public string? code { get; set; }
        public string? name { get; set; }
    }
}
