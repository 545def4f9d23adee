/*
 * Month catalog entry; id_periodicity is nullable, so a month may carry no periodicity id.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi.Catalogs
{
    public class ListCfdiMonth
    {
        public int id_month { get; set; }
        public int? id_periodicity { get; set; }
        public string code { get; set; }
        public string name { get; set; }
    }
}
