/*
 * A single business name of a company: its own id and the company id, tax regime id, RFC, address,
 * contact details, an integer postal code and a default flag.
 */
namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class DetailBusinessNameModel
    {
        public int id_company_business_name { get; set; }
        public int id_company { get; set; }
        public int id_tax_regime { get; set; }
        public string rfc { get; set; }
        public string business_name { get; set; }
        public string address { get; set; }
        public string colony { get; set; }
        /// <summary>
        /// cp is an int, so a postal code such as 01234 is held as 1234 and loses its leading zero.
        /// </summary>
        public int cp { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public bool is_default { get; set; }
    }
}
