/*
 * Value and label pair for one work order priority option.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrderPriority
{
    public class WorkOrderPriorityViewModel
    {
        #region PROPERTIES
        public int value { get; set; }
        public string label { get; set; }
        #endregion
    }
}
