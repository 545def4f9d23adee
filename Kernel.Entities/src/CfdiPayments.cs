/*
 * Stores one payment applied against an invoice: the related uuid_r, the payment date and form,
 * the rate and exchange rate, the operation number, series, folio and part number, and the
 * previous, paid and unpaid amounts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Unlike the other entity classes here, this one implements none of ICreate, IUpdate or
    /// ISoftDelete, although it carries the same three timestamp columns.
    /// </summary>
    public class CfdiPayments
    {
        [Required]
        public int id_cfdi_payment { get; set; }
        [Required]
        public int id_cfdi { get; set; }
        [Required]
        public string uuid_r { get; set; }
        public DateTime date_payment { get; set; }
        public string? payment_form_p { get; set; }
        public string rate_p { get; set; }
        public double? exchange_rate { get; set; }
        public string? operation_number { get; set; }
        public string? serie { get; set; }
        public string? folio { get; set; }
        public int? part_number { get; set; }
        public double? previous_amount { get; set; }
        public double? payment_amount { get; set; }
        public double? unpaid_amount { get; set; }
        public string? payment_form_dr { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_cfdi")]
        public Cfdi? Cfdi { get; set; }
    }
}
