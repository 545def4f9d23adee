namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Key is id_estatus; WorkOrder and Tracking reach it through keys with other names.
    /// </summary>
    public class Status
    {
        public int id_estatus { get; set; }
        public string? name { get; set; }
        public string? nombre { get; set; }
    }
}
