namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Lookup with id, abbreviation and name; no deleted_at field.
    /// </summary>
    public class SpecimenProvenance
    {
        public int id_specimen_provenance { get; set; }
        public string? abbreviation { get; set; }
        public string? name { get; set; }
    }
}
