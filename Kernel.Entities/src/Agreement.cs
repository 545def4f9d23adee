/*
 * Agreement row holding contract, credit, payment and sales contact data, with EF Core navigations
 * to its tests and related catalogs. Each navigation's ForeignKey attribute names the id property
 * that holds the link.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Agreement
    {
        public int id_agreement { get; set; }
        public int authorize_user { get; set; }
        public int? cant_sample { get; set; }
        public bool checksamplecant { get; set; }
        public string? contract_number { get; set; }
        /// <summary>
        /// credit_limit and percentage_credit_limit are both nullable, so either may be unset; the
        /// percentage is a float while the limit is a decimal.
        /// </summary>
        public decimal? credit_limit { get; set; }
        public DateTime? cutoff_date { get; set; }
        public string? group_career { get; set; }
        public int id_commercial_line { get; set; }
        public int? id_company { get; set; }
        public int? id_doctor { get; set; }
        public int? id_financing_methods { get; set; }
        public int id_pay_method { get; set; }
        public int? id_seller { get; set; }
        public int? id_use_cfdi { get; set; }
        public bool? is_global { get; set; }
        public bool? is_micro { get; set; }
        public bool is_pay_for_company { get; set; }
        public int medical_group { get; set; }
        public string? observations { get; set; }
        public string? payment_email { get; set; }
        public string? payment_name { get; set; }
        public int? payment_periodicity { get; set; }
        public string? payment_phone { get; set; }
        public float? percentage_credit_limit { get; set; }
        public bool required_invoice_company { get; set; }
        public string? sales_email { get; set; }
        public string? sales_name { get; set; }
        public string? sales_phone { get; set; }
        public string? sample_periodicity { get; set; }
        public bool status { get; set; }
        public string? swift_code { get; set; }
        /// <summary>
        /// validity is non-nullable, so every row carries a date, while cutoff_date may be null.
        /// </summary>
        public DateTime validity { get; set; }

        /// <summary>
        /// No ForeignKey attribute here; AgreementTest carries id_agreement and an Agreement
        /// navigation that point back to this row.
        /// </summary>
        public ICollection<AgreementTest>? AgreementTests { get; set; }
        /// <summary>
        /// id_commercial_line and id_pay_method are non-nullable ints, so in EF Core these two
        /// links are required. Company, Doctor, FinancingMethods and Seller use nullable ids and
        /// may be absent.
        /// </summary>
        [ForeignKey("id_commercial_line")] public CommercialLine? CommercialLine { get; set; }
        [ForeignKey("id_company")] public Company? Company { get; set; }
        [ForeignKey("id_doctor")] public Doctor? Doctor { get; set; }
        [ForeignKey("id_financing_methods")] public FinancingMethods? FinancingMethods { get; set; }
        [ForeignKey("id_pay_method")] public PayMethod? PayMethod { get; set; }
        [ForeignKey("id_seller")] public Seller? Seller { get; set; }
    }
}
