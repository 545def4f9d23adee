/*
 * Maps a related-invoice entry: the related UUID, its totals and its product, unit and concept
 * text. The entry is tied to its owning invoice through id_invoice and the Invoice navigation. No
 * property carries Required, so only the types and model configuration set what may be empty.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class InvoiceReleated: ICreate, IUpdate, ISoftDelete
    {
        public int id_invoice_releated { get; set; }
        public int id_invoice { get; set; }
        public int id_invoice_relationship { get; set; }
        public string UUID_releated { get; set; }
        public decimal total { get; set; }
        public decimal subtotal { get; set; }
        public decimal total_tax { get; set; }
        public string productCode { get; set; }
        public string unitCode { get; set; }
        public string concept { get; set; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
        [ForeignKey("id_invoice")]
        public Invoices? Invoice { set; get; }
    }
}
