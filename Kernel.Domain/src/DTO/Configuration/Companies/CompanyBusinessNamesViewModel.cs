/*
 * Carries one business-name record of a company: its tax identity, address, contact data and tax
 * regime. It links to the company, state and municipality by integer ids, and CompanyViewModel
 * holds a list of these records.
 */
namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class CompanyBusinessNamesViewModel
    {
        public int id_company_business_name { get; set; }
        public int id_company { get; set; }
        public int id_state { get; set; }
        public int id_municipality { get; set; }
        public int id_tax_regime { get; set; }
        public string rfc { get; set; }
        public string business_name { get; set; }
        public string address { get; set; }
        public string colony { get; set; }
        public int cp { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public bool is_default { get; set; }
        public int type_person { get; set; }
    }
}
