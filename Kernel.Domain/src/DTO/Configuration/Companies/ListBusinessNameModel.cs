/*
 * Business name row for listing. It holds the detail fields plus the tax regime code and name and
 * an integer type_person, but it has no is_default flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class ListBusinessNameModel
    {
        public int id_company_business_name { get; set; }
        public int id_company { get; set; }
        public int id_tax_regime { get; set; }
        public string rfc { get; set; }
        public string business_name { get; set; }
        public string address { get; set; }
        public string colony { get; set; }
        public int cp { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string code_tax_regime { get; set; }
        public string name_tax_regime { get; set; }
        /// <summary>
        /// type_person is an int here but a bool in CommercialLineViewModel.
        /// </summary>
        public int type_person { get; set; }
    }
}
