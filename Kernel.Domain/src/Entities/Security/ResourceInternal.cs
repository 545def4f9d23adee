namespace Kernel.Entities.Security
{
    /// <summary>
    /// A resource (route and method) held in memory with the view it belongs to.
    /// </summary>
    public class ResourceInternal
    {
        public int id_view { get; set; }
        public string url { get; set; }
        public string method { get; set; }
    }
}
