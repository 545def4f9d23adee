/*
 * Cancellation input for one invoice: a cancellation code plus two UUIDs, of which only uuid_from
 * is declared nullable.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class CreateCancellationModel
{
    public int id_invoice { get; set; }
    public string? uuid_from { get; set; }
    public string cancellation_code { get; set; }
    public string uuid_to { get; set; }

}
