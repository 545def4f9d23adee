/*
 * Carries the input for creating or editing an agreement. A nullable id_agreement sits beside a
 * company or doctor owner, payment and commercial-line ids, contract data, contacts, credit
 * settings and sample options. It nests the agreement's tests and a commercial-branch tree, so a
 * single request holds the agreement together with its related lists.
 */
using Kernel.Domain.DTO.Configuration.AgreementTest;
using Kernel.Domain.DTO.Configuration.CommercialLine;
using Kernel.Entities.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class CreateViewModel
    {
        public int? id_agreement { get; set; }
        public int? id_company { get; set; }
        public int? id_doctor { get; set; }
        /// <summary>
        /// Required cannot reject a zero here, because a non-nullable int always has a value when
        /// validated.
        /// </summary>
        [Required]
        public int id_pay_method { get; set; }
        [Required]
        public int id_commercial_line { get; set; }
        public int? id_use_cfdi { get; set; }
        public int? id_seller { get; set; }
        public int? id_financing_methods { get; set; }
        [Required]
        public string contract_number { get; set; }
        [Required]
        public DateTime validity { get; set; }
        public string sales_name { get; set; }
        public string sales_phone { get; set; }
        public string sales_email { get; set; }
        public string payment_name { get; set; }
        public string payment_phone { get; set; }
        public string payment_email { get; set; }
        public string observations { get; set; }
        public string swift_code { get; set; }
        public List<CreateAgreementTestViewModel> listAgreementTest { get; set; }
        public List<CommercialBranchViewModel> commercialBranchTreeView { get; set; }
        public bool? is_global { get; set; }
        public int? payment_periodicity { get; set; }
        public string sample_periodicity { get; set; }
        public DateTime? cutoff_date { get; set; }
        public decimal? credit_limit { get; set; }
        /// <summary>
        /// The flag and cant_sample are set independently; nothing in this class ties the flag to
        /// the count.
        /// </summary>
        public bool checksamplecant { get; set; }
        public int? cant_sample { get; set; }
        public float? percentage_credit_limit { get; set; }
        public int? company_category { get; set; }
        public bool is_micro { get; set; }
        public bool is_pay_for_company { get; set; }
        public bool required_invoice_company { get; set; }
    }
}
