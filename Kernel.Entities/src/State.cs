namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Lookup with an id and a name only; carries no timestamps.
    /// </summary>
    public class State
    {
        public int id_state { get; set; }
        public string? name { get; set; }
    }
}
