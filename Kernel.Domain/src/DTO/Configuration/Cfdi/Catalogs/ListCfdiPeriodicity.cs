/*
 * Periodicity catalog entry with an id, a code and a display name.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi.Catalogs
{
    public class ListCfdiPeriodicity
    {
        public int id_periodicity { get; set; }
        public string code { get; set; }
        public string name { get; set; }
    }
}
