/*
 * A curve time given as an integer value with an optional label.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderTimeCurveModel
    {
        public int value { get; set; }
        public string? label { get; set; }
    }
}
