/*
 * Maps an invoice header: issuer and receptor data, and catalog keys for tax regime, commercial
 * line, use, pay form and coin. It also holds an optional patient or company, the branch and user,
 * cancellation details, stamping and sending flags, PDF and XML file names, and the list of
 * InvoiceDetails lines. Every key with a navigation is matched to it by a ForeignKey attribute.
 */
using Kernel.Entities.Configuration.CfdiCatalogs;
using Kernel.Entities.Security;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Invoices : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_invoice { get; set; }
        [Required]
        public int id_invoice_settings { set; get; }
        /// <summary>
        /// id_patient, id_company and id_company_business_name are nullable, so an invoice can be
        /// saved with any of them unset; the class holds no rule on which must be present.
        /// </summary>
        public int? id_patient { set; get; }
        public int? id_company { set; get; }
        public int? id_company_business_name { get; set; }
        /// <summary>
        /// The issuing and receptor regimes both point at TaxRegime. Because two navigations share
        /// that type, the ForeignKey attributes tell EF Core which key belongs to each.
        /// </summary>
        [Required]
        public int id_tax_regime_issuing { set; get; }
        [Required]
        public int id_tax_regime_receptor { set; get; }
        [Required]
        public int id_commercial_line { get; set; }        
        [Required]
        public int id_use_cfdi { get; set; }
        /// <summary>
        /// id_pay_form is the key behind the PayMethod navigation; name_pay_method is separate text
        /// and is not tied to it.
        /// </summary>
        [Required]
        public int id_pay_form { get; set; }
        [Required]
        public int id_coin { get; set; }
        /// <summary>
        /// id_user and id_user_cancellation both point at User and are paired with User and
        /// UserCancellation only through their ForeignKey attributes.
        /// </summary>
        public int id_user { set; get; }
        public int id_branch { set; get; }
        public int? id_periodicity { set; get; }
        public int? id_month { set; get; }
        public int? id_user_cancellation { set; get; }
        public int? id_cfdi_cancellation { get; set; }
        public int? id_invoice_related { set; get; }
        public int? year { set; get; }
        public string? serie { get; set; }
        public string? folio { set; get; }
        public string? business_name { set; get; }
        public string name_pay_method { set; get; }
        public string expedition_place { get; set; }
        public string? name_issuing { get; set; }
        public string? rfc_issuing { set; get; }
        public string? postal_code_issuing { set; get; }
        public string? name_receptor { set; get; }
        public string? rfc_receptor { set; get; }
        public string? postal_code_receptor { set; get; }
        public string? payment_conditions { set; get; }
        public decimal type_change_coin { set; get; }
        public bool is_general_public { set; get; }
        /// <summary>
        /// status_invoice is a plain int with no enum or range check here.
        /// </summary>
        public int status_invoice { set; get; }
        public bool is_paid { set; get; }
        public string? additional_comments { set; get; }
        public string? UUID { set; get; }
        public bool is_detail_information { set; get; }
        public bool is_stamped { set; get; }
        public bool is_send_invoice { set; get; }
        public string? type_invoice { set; get; }
        public string? description_global { set; get; }
        /// <summary>
        /// DefaultValue from System.ComponentModel does not set the property, so a new object holds
        /// 0 until a value is assigned.
        /// </summary>
        [DefaultValue(1), Required]
        public byte type_visualization_invoice { set; get; }
        public DateTime? date_cancellation { get; set; }
        public string? name_pdf_invoice { get; set; }
        public string? name_xml_invoice { get; set; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
        [ForeignKey("id_patient")]
        public Patient? Patient { set; get; }
        [ForeignKey("id_company")]
        public Company? Company { set; get; }
        [ForeignKey("id_company_business_name")]
        public CompanyBusinessName? CompanyBusinessName { set; get; }
        [ForeignKey("id_tax_regime_issuing")]
        public TaxRegime? TaxRegimeIssuing { get; set; }
        [ForeignKey("id_tax_regime_receptor")]
        public TaxRegime? TaxRegimeReceptor { set; get; }
        [ForeignKey("id_commercial_line")]
        public CommercialLine? CommercialLine { set; get; }
        [ForeignKey("id_use_cfdi")]
        public UseCfdi? UseCfdi { set; get; }
        [ForeignKey("id_pay_form")]
        public PayMethod? PayMethod { set; get; }
        [ForeignKey("id_coin")]
        public Coins? Coins { set; get; }
        [ForeignKey("id_periodicity")]
        public CfdiPeriodicity? CfdiPeriodicity { set; get; }
        [ForeignKey("id_month")]
        public CfdiMonths? CfdiMonths { set; get; }
        [ForeignKey("id_branch")]
        public Branch?  Branch { set; get; }
        [ForeignKey("id_user")]
        public User? User { set; get; }
        [ForeignKey("id_user_cancellation")]
        public User? UserCancellation { set; get; }
        [ForeignKey("id_cfdi_cancellation")]
        public CfdiCancellations? cfdiCancellations { set; get; }
        /// <summary>
        /// EF Core pairs this collection with InvoiceDetails.Invoices, the only navigation in
        /// InvoiceDetails back to this type, over id_invoice.
        /// </summary>
        public IList<InvoiceDetails>? InvoiceDetails { set; get; }
    }
}
