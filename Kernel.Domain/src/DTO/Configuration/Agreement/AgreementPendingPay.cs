/*
 * Describes one agreement with a pending payment. It holds the client and contract identity, the
 * financing method and terms, and the billing contacts. Two amounts are kept, one plain and one
 * with tax, and the expiration and limit dates are strings.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class AgreementPendingPay
    {
        public int id_agreement {  get; set; }
        public string name_client {  get; set; }
        public string contract_number { get; set; }
        public string financing_method {  get; set; }
        public string payment_terms {  get; set; }
        public string payment_name { get; set; }
        public string payment_phone { get; set; }
        public string payment_email { get;set; }
        public decimal amount { get; set; }
        public string expiration_date { get; set; }
        public string corporate_reason { get; set; }
        /// <summary>
        /// This value is filled separately from amount; nothing in this class computes one from the
        /// other.
        /// </summary>
        public decimal amount_with_tax { get; set; }
        public string group_career { get; set; }
        public string name_group { get; set; }
        public string telephone { get; set; }
        public string limit_date { get; set; }
        public string email_pay { get; set; }
    }
}
