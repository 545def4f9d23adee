/*
 * Flattens an agreement for listing: its ids, contract data and contacts, then resolved names for
 * the company or doctor, the payment method, the commercial line and the financing method.
 * id_company and id_doctor are both nullable, so one record can carry a company agreement, a
 * doctor agreement, or neither. Validity stays a string, with a separate validAgreement flag
 * beside it.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class AgreementViewModel
    {
        public int id_agreement { get; set; }
        public int? id_company { get; set; }
        public int? id_doctor { get; set; }
        public int id_pay_method { get; set; }
        public int id_commercial_line { get; set; }
        public int? id_use_cfdi { get; set; }
        public int? id_seller { get; set; }
        /// <summary>
        /// Non-nullable here, while CreateViewModel and GetAgreementIdViewModel allow null, so a
        /// missing financing method reads as 0 in this view.
        /// </summary>
        public int id_financing_methods { get; set; }
        public string contract_number { get; set; }
        public string validity { get; set; }
        /// <summary>
        /// Nothing in this class derives this flag from the validity string; whoever fills the
        /// object sets both.
        /// </summary>
        public bool validAgreement { get; set; }
        public string sales_name { get; set; }
        public string sales_phone { get; set; }
        public string sales_email { get; set; }
        public string payment_name { get; set; }
        public string payment_phone { get; set; }
        public string payment_email { get; set; }
        public string observations { get; set; }
        public string seller_name { get; set; }

        public bool status { get; set; }

        public string name_company { get; set; }
        public string code_company { get; set; }
        public int? category { get; set; }
        public string category_name { get; set; }

        public string name_doctor { get; set; }
        public string address_doctor { get; set; }
        public string name_specialty { get; set; }
        public string email_doctor { get; set; }
        public string phone_doctor { get; set; }
        public string professional_license { get; set; }

        public string name_pay_method { get; set; }
        public string abbrevition_pay_method { get; set; }
        public string name_commercial_line { get; set; }
        public string financing_method_name { get; set; }
        public string sample_periodicity { get; set; }
        public bool? is_micro { get; set; }
        /// <summary>
        /// The percentage is float? and the limit is decimal?, so combining them needs an explicit
        /// cast and a null check on each.
        /// </summary>
        public float? percentage_credit_limit { get; set; }
        public decimal? credit_limit { get; set; }
    }
}
