/*
 * Update input carrying only some business name fields: name, RFC, tax regime, integer postal code
 * and email.
 */
namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class UpdateBusinessNameModel
    {
        public int id_company_business_name { get; set; }
        public string business_name { get; set; }
        public string rfc { get; set; }
        public int id_tax_regime { get; set; }
        public int cp { get; set; }
        public string email { get; set; }
    }
}
