/*
 * Bundles a user id, a branch id, one ListDevolutions, and the list of WorkOrderPaymentsUpdate
 * entries.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate
{
    public class WorkOrderSaveDevolution
    {
        public int id_user { get; set; }
        public ListDevolutions listDevolutions { get; set; }
        public int id_branch { get; set; }
        public List<WorkOrderPaymentsUpdate> listPayments { get; set; }
    }
}
