/*
 * Maps one line of an invoice: its work order, the optional exam or profile entry and price row it
 * comes from, and the catalog entries for product/service class, product/service and unit. It also
 * holds the amounts charged. Each id_ key with a navigation is matched to it by a ForeignKey
 * attribute, and Invoices holds the collection of these lines.
 */
using Kernel.Entities.Configuration.CfdiCatalogs;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class InvoiceDetails : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_invoice_detail { set; get; }
        [Required]
        public int id_invoice { set; get; }
        [Required]
        public int id_work_order { set; get; }
        /// <summary>
        /// The work-order exam and profile keys and the three price keys are all nullable. The
        /// class sets no rule on which of them is filled, so a line may carry any mix of them.
        /// </summary>
        public int? id_work_order_exam { set; get; }
        public int? id_work_order_profile { set; get; }
        public int? id_price { set; get; }
        public int? id_profile_price { get; set; }
        public int? id_profile_curve_price { get; set; }
        [Required]
        public int id_class_product_service { set; get; }
        public int? id_product_service { set; get; }
        [Required]
        public int id_unit { set; get; }
        /// <summary>
        /// product_code_service, code_unit and name_unit are kept as text on the row next to
        /// id_class_product_service and id_unit, so reading them needs no join to the catalog
        /// tables.
        /// </summary>
        [Required]
        public string product_code_service { set; get; }
        [Required]
        public string code_unit { set; get; }
        [Required]
        public string name_unit { set; get; }
        [Required]
        public string nim { set; get; }
        [Required]
        public string description { set; get; }
        /// <summary>
        /// These amounts have no Column type, so their precision comes from model configuration or
        /// the provider's default, unlike the decimal(18,4) price on external test prices.
        /// </summary>
        [Required]
        public decimal price { set; get; }
        [Required]
        public decimal price_urgent { set; get; }
        [Required]
        public decimal total_discount { set; get; }        
        [Required]
        public decimal price_tax { set; get; }
        /// <summary>
        /// Required has no effect on a bool, since it only rejects null; false passes.
        /// </summary>
        [Required]
        public bool is_general_public { set; get; }

        public decimal price_retentions { get; set; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }

        [ForeignKey("id_invoice")]
        public Invoices? Invoices { set; get; }
        [ForeignKey("id_work_order")]
        public WorkOrder? WorkOrder { set; get; }
        [ForeignKey("id_work_order_exam")]        
        public WorkOrderExam? WorkOrderExam { set; get; }
        [ForeignKey("id_work_order_profile")]
        public WorkOrderProfile? WorkOrderProfile { set; get; }
        [ForeignKey("id_price")]
        public Price? Price { set; get; }
        [ForeignKey("id_profile_price")]
        public ProfilePrices? ProfilePrices { set; get; }
        [ForeignKey("id_profile_curve_price")]
        public ProfileCurvePrice? ProfileCurvePrice { set; get; }
        [ForeignKey("id_class_product_service")]
        public ClasesProductServices? ClasesProductServices { set; get; }
        [ForeignKey("id_product_service")]
        public CfdiProductsServices? cfdiProductsServices { set; get; }
        [ForeignKey("id_unit")]
        public CfdiUnits? CfdiUnits { set; get; }
    }
}
