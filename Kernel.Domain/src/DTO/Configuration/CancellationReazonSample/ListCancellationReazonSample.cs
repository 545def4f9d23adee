/*
 * Read model pairing each cancellation reason's id with its text for listing.
 */
namespace Kernel.Domain.DTO.Configuration.CancellationReazonSample
{
    public class ListCancellationReazonSample
    {
        public int id_cancellation_reazon_sample { get; set; }
        public string cancellation_reazon { get; set; }
    }
}
