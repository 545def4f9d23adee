/*
 * Pairs a work order id with a status id.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderUpdateStatus
    {
        public int id_work_order { get; set; }
        public int id_estatus_order { get;set; }
    }
}
