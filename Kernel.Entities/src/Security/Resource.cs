namespace Kernel.Entities.Security
{
    /// <summary>
    /// Pairs a method and url with a view through id_view.
    /// </summary>
    public class Resource
    {
        public int id_resource { get; set; }
        public int id_view { get; set; }
        public string? method { get; set; }
        public string? url { get; set; }
    }
}
