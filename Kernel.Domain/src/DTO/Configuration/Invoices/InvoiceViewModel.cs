/*
 * Read model for one invoice: its series, number, date and CFDI use, the commercial line and
 * branch, and the receiver's contact data. Patient and company fields sit side by side; id_patient
 * and id_company are nullable, so the fields of one side may be empty, depending on who was
 * billed. listTestInvoice holds the billed lines as ListDetailInvoice items.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class InvoiceViewModel
{
    public int id_invoice { get; set; }
    public int id_commercial_line { get; set; }
    public int id_branch { get; set; }
    public int? id_patient { get; set; }
    public int? id_company { get; set; }
    public int? id_user { get; set; }
    public int id_use_cfdi { get; set; }
    public string serie_invoice { get; set; }
    public string num_invoice { get; set; }
    /// <summary>
    /// Date and time are kept as two separate strings, not as a DateTime.
    /// </summary>
    public string date_invoice { get; set; }
    public string time_invoice { get; set; }
    public string use_cfdi { get; set; }
    public string email_invoice { get; set; }
    public string rfc_invoice { get; set; }
    public string phone_invoice { get; set; }
    public string longName_commercial_line { get; set; }
    /// <summary>
    ///     Rfc del laboratorio
    /// </summary>
    public string rfc_commercial_line { get; set; }
    public string name_branch { get; set; }

    //paciente
    public string full_name_patient { get; set; }
    public string rfc_patient { get; set; }
    public string address_patient { get; set; }
    public string cp_patient { get; set; }
    public string phone_patient { get; set; }
    public string email_patient { get; set; }

    //empresa
    public string business_name_company { get; set; }
    public string rfc_company { get; set; }
    public string address_company { get; set; }
    public string cp_company { get; set; }
    public string colony_company { get; set; }
    public List<ListDetailInvoice> listTestInvoice { get; set; }
}
