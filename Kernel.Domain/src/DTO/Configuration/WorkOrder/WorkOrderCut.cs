/*
 * Cash-cut summary: WorkOrderCash rows, counts of work orders and cancellations, the first and
 * last work order ids, decimal totals for discounts, cancellations with tax, income by cash and
 * card or transfer, expenses, sales and utilities, and detail items typed from
 * Kernel.Entities.Operation.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderCut
    {
        public List<WorkOrderCash> WorkOrderCash { get; set; }
        public int total_work_orders { get; set; }
        public decimal total_discounts { get; set; }
        public decimal total_work_order_cancels { get; set; }
        public int id_work_order_first { get; set; }
        public int id_work_order_last { get; set; }
        public int cancell { get; set; }
        public decimal cancellAndIva { get; set; }
        // DetailAmount's movement totals and GetCashCut's totals by currency.
        public decimal total { get; set; }
        public decimal income_cash { get; set; }
        public decimal income_card_transfer { get; set; }
        public decimal expenses { get; set; }
        public decimal sales_amount { get; set; }
        public decimal income_Utilities { get; set; }
        public List<Kernel.Entities.Operation.WorkOrderDetailCut> items { get; set; }
    }
}
