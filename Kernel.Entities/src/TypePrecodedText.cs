namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Holds at most one positive entry, which points back through id_type_precoded_text.
    /// </summary>
    public class TypePrecodedText
    {
        public int id_type_precoded_text { get; set; }
        public string? name { get; set; }
        public TypePrecodedTextPositive? TypePrecodedTextPositive { get; set; }
    }
}
