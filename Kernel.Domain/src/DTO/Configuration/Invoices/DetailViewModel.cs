/*
 * Request body that names one invoice by its id_invoice.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class DetailViewModel
{
    public int id_invoice { get; set; }

}
