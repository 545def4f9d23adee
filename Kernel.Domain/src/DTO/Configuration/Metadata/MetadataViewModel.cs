/*
 * Parameters for a metadata request: the rfc_solicitante, rfc_emisor and rfc_receptor values,
 * start and end dates as plain strings, and a request type.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Metadata
{
    public class MetadataViewModel
    {
        public string rfc_solicitante { get; set; }
        public string rfc_emisor { get; set; }
        public string rfc_receptor { get; set; }
        public string fecha_inicial { get; set; }
        public string fecha_final { get; set; }
        public string tipo_solicitud { get; set; }
    }
}
