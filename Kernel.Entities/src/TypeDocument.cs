namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Lookup with an id, a name and a code string.
    /// </summary>
    public class TypeDocument
    {
        public int id_type_document { get; set; }
        public string? name { get; set; }
        public string? code { get; set; }
    }
}
