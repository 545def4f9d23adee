/*
 * Tax regime catalog entry carrying an id, its code and its name.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi.Catalogs
{
    public class TaxRegimeViewModel
    {
        public int id_tax_regime { get; set; }
        public string code { get; set; }
        public string name { get; set; }
    }
}
