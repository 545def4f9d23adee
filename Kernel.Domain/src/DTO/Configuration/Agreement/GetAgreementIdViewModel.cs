/*
 * Returns one agreement by id for editing. It holds the stored ids and settings together with
 * resolved names for the seller, commercial line, doctor, company and company turn, plus the
 * agreement's tests and branch tree. Most of its setting names match CreateViewModel's, but
 * validity and cutoff_date are strings here and DateTime there.
 */
using Kernel.Domain.DTO.Configuration.AgreementTest;
using Kernel.Domain.DTO.Configuration.CommercialLine;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class GetAgreementIdViewModel
    {
        public int id_agreement { get; set; }
        public int? id_company { get; set; }
        public int? id_doctor { get; set; }
        public int id_pay_method { get; set; }
        public int? id_financing_methods { get; set; }
        public int id_commercial_line { get; set; }
        public int? id_use_cfdi { get; set; }
        public int? id_seller { get; set; }
        public string contract_number { get; set; }
        public string validity { get; set; }
        public string sales_name { get; set; }
        public string sales_phone { get; set; }
        public string sales_email { get; set; }
        public string payment_name { get; set; }
        public string payment_phone { get; set; }
        public string payment_email { get; set; }
        public string observations { get; set; }
        public string seller_name { get; set; }
        public string swift_code { get; set; }
        /// <summary>
        /// is_global is nullable, and agreement_global further down is a plain bool; each is filled
        /// on its own.
        /// </summary>
        public bool? is_global { get; set; }
        public int? payment_periodicity { get; set; }
        public string cutoff_date { get; set; }
        public decimal? credit_limit { get; set; }
        public float? percentage_credit_limit { get; set; }
        public string name_commercial_line { get; set; }
        /// <summary>
        /// category is int? here but a plain int in InformationAgreementViewModel, so copying
        /// between them needs a null check.
        /// </summary>
        public int? category { get; set; }
        public bool checksamplecant { get; set; }
        public int? cant_sample { get; set; }
        public string name_doctor { get; set; }
        public string address_doctor { get; set; }
        public string name_specialty { get; set; }
        public string email_doctor { get; set; }
        public string phone_doctor { get; set; }
        public string professional_license { get; set; }
        public string name_company { get; set; }
        public string code_company { get; set; }
        public string address { get; set; }
        public int? id_company_turn { get; set; }
        public string name_company_turn { get; set; }
        public string email_company { get; set; }
        public string phone_company { get; set; }
        public string rfc_company { get; set; }
        public bool agreement_global { get; set; }
        public string sample_periodicity { get; set; }
        /// <summary>
        /// is_micro is nullable here but a plain bool in CreateViewModel, so null must be mapped to
        /// a value before it is sent back.
        /// </summary>
        public bool? is_micro { get; set; }
        public bool is_pay_for_company { get; set; }
        public bool required_invoice_company { get; set; }

        /// <summary>
        /// Tests come back as ListAgreementTest rows, a different type from the
        /// CreateAgreementTestViewModel list that CreateViewModel accepts.
        /// </summary>
        public List<ListAgreementTest> listAgreementTests { get; set; }

        public List<CommercialBranchViewModel> commercialBranchTreeView { get; set; }
    }
}
