/*
 * Update input carrying the id of a cancellation reason and its new text.
 */
namespace Kernel.Domain.DTO.Configuration.CancellationReazonSample
{
    public class UpdateCancellationReazonModel
    {
        public int id_cancellation_reazon_sample { get; set; }
        public string cancellation_reazon { get; set; }
    }
}
