/*
 * Summarizes a company by its code, optional name and RFC, plus a count of its agreements.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class CompaniesAgreements
    {
        public int id_company { get; set; }
        public string code { get; set; }
        public string? name { get; set; }
        public string? rfc { get; set; }
        public int cont_agreements { get; set; }
    }
}
