/*
 * A recorded payment on a work order: method name and id, payment row id, decimal amount and a
 * fully-paid flag.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListUpdatePayMethods
    {
        public string name { get; set; }
        public int id_work_order_pay { get; set; }
        public int id_work_order { get; set; }
        public int id_pay_method { get; set; }
        public decimal amount { get; set; }
        public bool fully_paid { get; set; }
    }
}
