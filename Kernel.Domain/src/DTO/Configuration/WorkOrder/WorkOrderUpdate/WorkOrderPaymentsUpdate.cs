/*
 * A payment entry on a work order: order and payment row ids, method id and name, decimal amount,
 * and deleted and is_edited flags.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate
{
    public class WorkOrderPaymentsUpdate
    {
        public int id_work_order { get; set; }
        public int id_work_order_pay { get; set; }
        public int id_pay_method { get; set; }
        public decimal amount { get; set; }
        public string name { get; set; }
        public bool deleted { get; set; }
        public bool is_edited { get; set; }
    }
}
