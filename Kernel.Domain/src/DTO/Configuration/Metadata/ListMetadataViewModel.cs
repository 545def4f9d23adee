namespace Kernel.Domain.DTO.Configuration.Metadata
{
    /// <summary>
    /// One invoice metadata row. total is decimal, keeping its cents, and dates are strings.
    /// </summary>
    public class ListMetadataViewModel
    {
        public int id_metadata { get; set; }
        public string uuid { get; set; }
        public string rfc_emisor { get; set; }
        public string rfc_receptor { get; set; }
        public string nombre_emisor { get; set; }
        public string nombre_receptor { get; set; }
        public decimal total { get; set; }
        public string tipo_cfdi { get; set; }
        public string tipo { get; set; }
        public string fecha { get; set; }
        /// <summary>
        /// status comes paired with fecha_cancelacion, which is filled for cancelled invoices.
        /// </summary>
        public bool status { get; set; }
        public string fecha_cancelacion { get; set; }
        
    }
}
