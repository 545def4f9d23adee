/*
 * A curve time value, explicitly starting at 0, with an optional label.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate
{
    public class ListTimeCurvesViewModel
    {
        public int value { get; set; } = 0;
        public string? label { get; set; }
    }
}
