/*
 * Groups a company's identity with its AgreementDetail records and an agreement count. The count
 * is set by the code that fills the object and is not derived from the list.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class CompanyAgreementViewModel
    {
        public int id_company { get; set; }
        public string? code { get; set; }
        public string? name { get; set; }
        public string? rfc { get; set; }

        public List<AgreementDetail> agreementViews { get; set; }

        public int cont_agreements { get; set; }


    }
}
