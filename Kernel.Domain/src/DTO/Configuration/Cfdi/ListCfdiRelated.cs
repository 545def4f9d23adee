/*
 * A related CFDI, given by its relationship type and its UUID.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi
{
    public class ListCfdiRelated
    {
        public string tipo_relacion { get; set; }
        public string uuid_r { get; set; }
    }
}
