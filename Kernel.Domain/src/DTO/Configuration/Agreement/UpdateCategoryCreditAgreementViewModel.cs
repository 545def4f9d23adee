/*
 * Carries a company category change together with one agreement's optional credit limit and
 * credit-limit percentage.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class UpdateCategoryCreditAgreementViewModel
    {
        public int id_company { get; set; }
        public int category { get; set; }
        public int id_agreement { get; set; }
        public decimal? credit_limit { get; set; }
        public float? percentage_credit_limit { get; set; }
    }
}
