/*
 * A time entry for a curve, with an optional label and an integer value.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class TimeCurvesModel
    {
        public string? label { get; set; } 
        public int value { get; set; } 
    }
}
