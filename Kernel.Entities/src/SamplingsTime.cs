namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// nim is a plain string here, with no navigation attached to it.
    /// </summary>
    public class SamplingsTime
    {
        public int id_sampling_time { get; set; }
        public string? comments { get; set; }
        public string? nim { get; set; }
    }
}
