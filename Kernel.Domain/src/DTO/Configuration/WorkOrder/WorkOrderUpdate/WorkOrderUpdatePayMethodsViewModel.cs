/*
 * A payment on a work order: optional row id, pay method, decimal amount and optional branch.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate
{
    public class WorkOrderUpdatePayMethodsViewModel
    {
        #region PROPERTIES
        public int? id_work_order_pay { get; set; }
        public int id_work_order { get; set; }
        public int id_pay_method { get; set; }
        public decimal amount { get; set; }
        public int? id_branch { get; set; }
        #endregion

    }
}
