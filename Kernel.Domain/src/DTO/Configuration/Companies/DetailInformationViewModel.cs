/*
 * Company detail: main business name, RFC, address and contact, the company turn id and name,
 * agreement flag, category, block status and consecutive numbering, plus all business names.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class DetailInformationViewModel
    {
        public int id_company { get; set; }
        public string code { get; set; }
        public string business_name { get; set; }
        public string rfc { get; set; }
        public string address { get; set; }
        public int cp { get; set; }
        public string colony { get; set; }
        public string phone { get; set; }
        public string contact_email { get; set; }
        public int id_company_turn { get; set; }
        public string name_company_turn { get; set; }
        /// <summary>
        /// agreement_global is a nullable bool, so it can be unset as well as true or false.
        /// </summary>
        public bool? agreement_global { get; set; }
        public int category { get; set; }
        /// <summary>
        /// is_block is an int, not a bool like the other flags.
        /// </summary>
        public int is_block { get; set; }
        public bool consecutive_number { get; set; }
        public List<CompanyBusinessNamesViewModel> ListCompanyBusinessNames { get; set; }
    }
}
