namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Lookup with an id and a name; no timestamps or deleted_at.
    /// </summary>
    public class Specialty
    {
        public int id_specialty { get; set; }
        public string? name { get; set; }
    }
}
