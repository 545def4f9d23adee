/*
 * One returned test, identified by a nullable order-exam or order-profile id, with its decimal
 * amount, tax and discount, plus its code and name.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate
{
    public class ListTestDevolution
    {
        public Nullable<int> id_work_order_exam { get; set; }
        public Nullable<int> id_work_order_profile { get; set; }
        public decimal amount { get; set; }
        public decimal iva { get; set; }
        public decimal discount { get; set; }
        public string code { get; set; }
        public string name { get; set; }
    }
}
