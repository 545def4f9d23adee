/*
 * A value and label pair, used as the time list in ListTestUpdateViewModel.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListUpdateTimes
    {
        public int value{get; set;}
        public string label{get; set;}
    }
}
