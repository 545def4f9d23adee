namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Row keyed by id_sampling, with no timestamps and no deleted_at field.
    /// </summary>
    public class Sampling
    {
        public int id_sampling { get; set; }
        public string? code { get; set; }
        public string? name { get; set; }
    }
}
