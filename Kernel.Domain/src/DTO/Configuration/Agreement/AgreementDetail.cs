/*
 * Holds an agreement record joined for display. Its foreign-key ids sit beside the resolved
 * company, payment-method, commercial-line and seller names, along with credit figures and period
 * counters. AgreementDetail nests three lists: periods as ListPeriods value/label pairs,
 * TransactionAgreement movement rows and TransactionPaymentPeriods payments recorded by a user.
 * AgreementDetailReportTransaction is a separate flat row pairing a contract and a date span with
 * an amount and a total. Dates and times in every class here are kept as strings, not DateTime.
 */
using Kernel.Domain.DTO.Configuration.AgreementTest;
using Kernel.Domain.DTO.Configuration.CommercialLine;
using System.Collections.Generic;
using System.Linq;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class AgreementDetail
    {
        public int id_agreement { get; set; }
        public int id_company { get; set; }
        public int id_pay_method { get; set; }
        public int id_commercial_line { get; set; }
        public int id_use_cfdi { get; set; }
        /// <summary>
        /// This is the only nullable id in the class, so an agreement can carry no financing method
        /// while every other id defaults to 0.
        /// </summary>
        public int? id_financing_methods { get; set; }
        public int id_seller { get; set; }
        public string contract_number { get; set; }
        /// <summary>
        /// Validity is text here, whereas CreateViewModel takes a DateTime, so any formatting
        /// happens before this object is filled.
        /// </summary>
        public string validity { get; set; }
        public bool alertValidity { get; set; }
        public string payment_terms { get; set; }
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
        public string name_pay_method { get; set; }
        public string abbrevition_pay_method { get; set; }
        public string name_commercial_line { get; set; }
        /// <summary>
        /// limit and used are float while transaction amounts below are decimal, and C# has no
        /// implicit conversion between the two, so comparing them needs an explicit cast.
        /// </summary>
        public float limit {  get; set; }
        public float used { get; set; }
        public int cont_periods {  get; set; }
        public int number_period {  get; set; }
        public string from {  get; set; }
        public string to {  get; set; }

        /// <summary>
        /// Each entry pairs a numeric period value with its label.
        /// </summary>
        public List<ListPeriods> periods { get; set; }  

        public List<TransactionAgreement> listTransactions {  get; set; }

        public List<TransactionPaymentPeriods> listPaymentPeriods { get; set; }
    }

    public class AgreementDetailReportTransaction
    {
        public string contract_number { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        public string status {  get; set; }
        public decimal amount { get; set;}
        public decimal total {  get; set; }
    }
    public class TransactionAgreement
    {
        public string type { get; set; }
        public string name_concept { get; set; }
        public decimal amount { get; set;}
        public string date {  get; set; }
        public string movement {  get; set; }
    }

    public class TransactionPaymentPeriods
    {
        public int id_agreement_payment { get; set; }
        public int id_user { get; set; }
        public decimal amount { get; set; }
        public string name_user { get; set; }
        public string date { get; set; }
        public string time { get; set; }
    }

}
