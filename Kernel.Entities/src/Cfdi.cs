/*
 * Stores one invoice header: its required uuid and date, optional series and folio, payment terms,
 * currency and exchange rate, amounts, and the issuer and receiver tax ids and names.
 * CfdiConcepts, CfdiPayments, CfdiRelated and CfdiRetentions rows point to it through id_cfdi.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Cfdi : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_cfdi { get; set; }
        [Required]
        public string uuid { get; set; }
        public string? serie { get; set; }
        public string? folio { get; set; }
        [Required]
        public DateTime date_cfdi { get; set; }
        public string? payment_form { get; set; }
        public string? payment_conditions { get; set; }
        public string? payment_method { get; set; }
        public string? coin { get; set; }
        public double? exchange_rate { get; set; }
        public string? expedition_place { get; set; }
        [Required]
        public double subtotal { get; set; }
        /// <summary>
        /// discount is nullable while subtotal and total are required, so a missing discount reads
        /// as null, not 0.
        /// </summary>
        public double? discount { get; set; }
        [Required]
        public double total { get; set; }
        public string? cfdi_type { get; set; }
        public string? cfdi_version { get; set; }
        [Required]
        public string rfc_issuing { get; set; }
        [Required]
        public string rfc_receiver { get; set; }
        public string? name_issuing { get; set; }
        public string? name_receiver { get; set; }
        public string? tax_regime_issuing { get; set; }
        public string? use_cfdi { get; set; }
        /// <summary>
        /// stamp_date is a non-nullable DateTime without [Required], so an unset value is
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime stamp_date { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
