/*
 * Pairs a work order id with one comment text.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderComments 
    {
        public int id_work_order { get; set; }
        public string comment { get; set; }

    }
}
