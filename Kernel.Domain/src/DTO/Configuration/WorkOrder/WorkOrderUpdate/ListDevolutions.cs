/*
 * A devolution for one work order: an optional return-reason id and the ListTestDevolution
 * entries.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate
{
    public class ListDevolutions
    {
        public Nullable<int> id_return_reason { get; set; }
        public int id_work_order { get; set; }
        public List<ListTestDevolution> listTestDevolution { get; set; }
    }
}
