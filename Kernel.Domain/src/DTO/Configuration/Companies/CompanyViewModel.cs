/*
 * Describes a company for configuration screens and requests: ids for state, municipality and
 * company turn, identity and address fields, result-delivery emails, microsite credentials and
 * flags, and the list of its business names. The name_* fields carry display names next to those
 * ids.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class CompanyViewModel
    {
        /// <summary>
        /// RequiredAttribute only rejects null, so on this field and the other non-nullable int and
        /// bool fields it always passes. A missing value arrives as 0 or false.
        /// </summary>
        [Required]
        public int id_company { get; set; }
        [Required]
        public int id_state { get; set; }
        [Required]
        public int id_municipality { get; set; }
        [Required]
        public int id_company_turn { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }

        [Required]
        public bool is_maquila { get; set; }
        [Required]
        public string bussines_name { get; set; }
        [Required]
        public string rfc { get; set; }
        [Required]
        public string address { get; set; }
        [Required]
        public int cp { get; set; }
        [Required]
        public string colony { get; set; }
        [Required]
        public string phone { get; set; }
        [Required]
        public string customer_since { get; set; }
        [Required]
        public bool send_results_pacient { get; set; }
        public string results_email { get; set; }
        [Required]
        public string contact_email { get; set; }
        public string logo { get; set; }
        public string name_state { get; set; }
        public string name_municipality { get; set; }
        public string name_company_turn { get; set; }

        public bool? is_requirements { get; set; }
        public string requirements { get; set; }
        public byte[] imgLogo { get; set; }

        public bool microsite { get; set; }
        public string? password_microsite { get; set; }
        public string? username { get; set; }
        public int category { get; set; }
        public int is_block { get; set; }

        public bool consecutive_number { get; set; }

        public bool agreement_global { get; set; }

        /// <summary>
        /// Each item is a CompanyBusinessNamesViewModel whose id_company links it back to this
        /// company.
        /// </summary>
        public List<CompanyBusinessNamesViewModel> listCompanyBusinessNames { get; set; }
    }
}
