/*
 * Input holding only the text of a new cancellation reason.
 */
namespace Kernel.Domain.DTO.Configuration.CancellationReazonSample
{
    public class CreateViewModel
    {
        public string cancellation_reazon { get; set; }
    }
}
