/*
 * Holds a single indication text for a test.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderTestIndications
    {
        public string indication { get; set; }
    }
}
