namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Unlike most lookups here, the code field is named code_specimen.
    /// </summary>
    public class Specimen
    {
        public int id_specimen { get; set; }
        public string? abbreviation { get; set; }
        public string? code_specimen { get; set; }
        public string? name { get; set; }
    }
}
