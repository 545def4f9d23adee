/*
 * Pairs a company's name, code and category with one agreement's id, code and validity string,
 * plus an optional credit-limit percentage.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class InformationAgreementViewModel
    {
        public int id_company { get; set; }
        public string name_company { get; set; }
        public string code_company { get; set; }
        public int category { get; set; }
        public int id_agreement { get; set; }
        
        public string code_agreement {  get; set; }
        public string validity { get; set; }
        public float? percentage_credit_limit { get; set; }


    }
}
