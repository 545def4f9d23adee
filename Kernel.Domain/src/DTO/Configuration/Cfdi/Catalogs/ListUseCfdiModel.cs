/*
 * CFDI use catalog entry with an id, a code and a display name.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi.Catalogs
{
    public class ListUseCfdiModel
    {
        public int id_use_cfdi { get; set; }
        public string code { get; set; }
        public string name { get; set; }
    }
}
