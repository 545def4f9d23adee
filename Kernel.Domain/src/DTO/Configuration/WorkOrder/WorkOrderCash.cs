/*
 * One payment on a work order: a decimal amout, the method name and id, a fully-paid flag, the
 * order id and an indicador integer.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderCash
    {
        public decimal amout { get; set; }
        public string pay_method { get; set; }
        public int id_pay_method { get; set; }
        public bool fully_paid { get; set; }
        public int id_work_order { get; set; }
        public int indicador { get; set; }
    }
}
