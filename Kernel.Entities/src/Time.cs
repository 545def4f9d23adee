namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Lookup holding only an id and a name.
    /// </summary>
    public class Time
    {
        public int id_time { get; set; }
        public string? name { get; set; }
    }
}
