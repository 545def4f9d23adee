/*
 * Names an invoice preview by its UUID and its work order id.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class InvoicePDFPreview
{
    public string UUID { get; set; }
    public int id_work_order { get; set; }
}
