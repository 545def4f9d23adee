/*
 * Input for creating an invoice: issuer and receiver tax data, catalogue ids for pay form,
 * currency, CFDI use and tax regimes, and the lines to bill. The nullable ids let one shape cover
 * several cases: a receiver may be a patient, a company or neither, and the period fields
 * (id_periodicity, id_month, year) stay null unless sent. Related documents arrive in three lists
 * by kind: invoice lines as ListInvoiceDetails, payment invoices as ListFilterInvoices and egress
 * invoices as ListInvoicesEgreess.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class CreateViewModel
{
    public int id_branch { get; set; }
    public int? id_invoice { get; set; }
    public int? id_patient { get; set; }
    public int? id_company { get; set; }
    public int? id_company_business_name { get; set; }
    public int id_tax_regime_issuing { get; set; }
    public int id_tax_regime_receptor { get; set; }
    public int id_commercial_line { get; set; }
    public int id_use_cfdi { get; set; }
    public int id_pay_form { get; set; }
    public int id_coin { get; set; }
    public int? id_periodicity { get; set; }
    public int? id_month { get; set; }
    public int? id_type_releationship { get; set; }
    public int id_user { get; set; }
    /// <summary>
    /// The person type of the issuer and of the receiver is held as a bool, so an absent value
    /// binds as false.
    /// </summary>
    public bool type_person_issuing { get; set; }
    public bool type_person_receptor { get; set; }
    public int? year { get; set; }
    public string name_pay_method { get; set; }
    public string expedition_place { get; set; }
    public string name_issuing { get; set; }
    public string rfc_issuing { get; set; }
    public string postal_code_issuing { get; set; }
    public string name_receptor { get; set; }
    public string rfc_receptor { get; set; }
    public string postal_code_receptor { get; set; }
    public string email_receptor { get; set; }
    public string payment_conditions { get; set; }
    /// <summary>
    /// The exchange rate is a non-nullable decimal, so it is 0 when not sent.
    /// </summary>
    public decimal type_change_coin { get; set; }
    public bool is_general_public { get; set; }
    public string additional_comments { get; set; }
    public string type_document { get; set; }
    public List<ListInvoiceDetails> listInvoiceDetails { get; set; }
    public List<ListFilterInvoices> ListInvoicesPayments { get; set; }
    public List<ListInvoicesEgreess> ListInvoicesEgreesses { get; set; }
    public string name_pdf_factura { get; set; }
    public bool sendInvoiced { get; set; }
    public string type_invoice_company { get; set; }
    public string description_global { get; set; }
    /// <summary>
    /// Uses the same ListInvoicesExamsAndProfiles type that each ListInvoiceDetails item also
    /// carries.
    /// </summary>
    public List<ListInvoicesExamsAndProfiles> ListInvoicesExamsAndProfiles { get; set; }
    public string global_description { get; set; }
}
