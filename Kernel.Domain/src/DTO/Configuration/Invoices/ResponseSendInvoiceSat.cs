/*
 * Result of sending an invoice: return code, invoice uuid and the names of its PDF and XML files.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ResponseSendInvoiceSat
{
    public string? retCode { get; set; }
    public string? uuid_invoice { get; set; }
    public string? name_pdf_invoice { get; set; }
    public string? name_xml_invoice { get; set; }
}
