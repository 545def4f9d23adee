/*
 * Names one invoice to download, with a send_email flag that is false when not sent.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class InvoiceDownloadViewModel
{
    public int id_invoice { get; set; }
    public bool send_email { get; set; }
}
