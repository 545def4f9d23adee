/*
 * Maps a payment recorded against an invoice: the payment date, pay method and coin with their
 * codes, type_change and parciality_number. It also holds previous_amount, payment_amount and
 * outside_balance. Invoice, PayMethod and Coin resolve id_invoice, id_pay_method and id_coin;
 * id_invoice_payment has no navigation here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Kernel.Entities.Configuration.CfdiCatalogs;

namespace Kernel.Entities.Configuration
{
    public class InvoicePaymentComplement: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_invoice_payment_complement { get; set; }
        [Required]
        public int id_invoice { get; set; }
        [Required]
        public int id_invoice_payment { get; set; }
        [Required]
        public int id_pay_method { set; get; }
        [Required]
        public int id_coin { get; set; }
        [Required]
        public string version { get; set; }
        [Required]
        public DateTime payment_date { get; set; }
        /// <summary>
        /// code_pay_method and code_coin are Required text held beside the id_pay_method and
        /// id_coin keys, so both the key and the code must be filled to pass validation.
        /// </summary>
        [Required]
        public string code_pay_method { get; set; }
        [Required]
        public string code_coin { get; set; }
        [Required]
        public decimal type_change { get; set; }
        [Required]
        public string name_type_method { set; get; }
        [Required]
        public int parciality_number { get; set; }

        [Required]
        public decimal previous_amount { get; set; }
        [Required]
        public decimal payment_amount { get; set; }
        [Required]
        public decimal outside_balance { get; set; }
        /// <summary>
        /// uuid_invoice_payment is the only nullable text on the row, so a row can be saved without
        /// it.
        /// </summary>
        public string? uuid_invoice_payment { set; get; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }

        [ForeignKey("id_invoice")]
        public Invoices? Invoice { set; get; }
        [ForeignKey("id_pay_method")]
        public PayMethod? PayMethod { get; set; }
        [ForeignKey("id_coin")]
        public Coins? Coin { get; set; }
    }
}
