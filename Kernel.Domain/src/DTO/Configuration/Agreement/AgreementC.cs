/*
 * Agreement payloads. The full update shape carries company, payment, billing, seller and
 * financing ids, contract data, commercial and payment contacts, credit settings, and nested
 * per-test pricing and branch selections. A flat result describes how an agreement applies to one
 * test range or exam, and a small pair links an agreement to a period.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.CommercialLine;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class UpdateViewModel
    {
        /// <summary>
        /// Required on the non-nullable ints and on the DateTime validity never fails, because an
        /// absent value binds to 0 or DateTime.MinValue. Only the contract and contact strings are
        /// actually checked.
        /// </summary>
        [Required]
        public int id_agreement { get; set; }
        [Required]
        public int id_company { get; set; }
        [Required]
        public int id_pay_method { get; set; }
        [Required]
        public int id_commercial_line { get; set; }
        [Required]
        public int id_use_cfdi { get; set; }
        [Required]
        public int id_seller { get; set; }
        [Required]
        public int id_financing_methods { get; set; }
        [Required]
        public string contract_number { get; set; }
        [Required]
        public DateTime validity { get; set; }
        [Required]
        //commercial contact
        public string sales_name { get; set; }
        [Required]
        public string sales_phone { get; set; }
        [Required]
        public string sales_email { get; set; }
        [Required]
        //payment contact
        public string payment_name { get; set; }
        [Required]
        public string payment_phone { get; set; }
        [Required]
        public string payment_email { get; set; }
        public string observations { get; set; }
        public string? swift_code { get; set; }
        public int payment_periodicity { get; set; }
        public string? cutoff_date { get; set; }
        /// <summary>
        /// Both credit fields are nullable. The percentage is a float and the limit is a decimal,
        /// so combining them needs an explicit conversion.
        /// </summary>
        public decimal? credit_limit { get; set; }
        public string? sample_periodicity { get; set; }
        public bool is_micro { get; set; }
        public float? percentage_credit_limit { get; set; }
        /// <summary>
        /// Nested test updates reuse UpdateAgreementTest, whose own range list carries the pricing
        /// ranges for each test.
        /// </summary>
        public List<AgreementTest.UpdateAgreementTest> listAgreementTest { get; set; }
        public List<CommercialBranchViewModel> commercialBranchTreeView { get; set; }
    }

    /// <summary>
    /// Flat row for one agreement test. It names both the matching range and the agreement exam, so
    /// callers get the percentage and all the agreement flags in a single object.
    /// </summary>
    public class ValidateAgreement
    {
        public int id_agreement { get; set; }
        public int id_agreement_test_range { get; set; }
        public string contract_number { get; set; }
        public float percentage { get; set; }
        public bool is_global { get; set; }
        public bool auto_reedem { get; set; }
        public bool is_pay_for_company { get; set; }
        public bool required_invoice_company { get; set; }
        public bool is_agreement { get; set; }
        public int id_agreement_exam { get; set; }
    }

    public class ListAgreements
    {
        public int id_agreement { get; set; }
        public int id_agreement_period { get; set; }
    }
}
