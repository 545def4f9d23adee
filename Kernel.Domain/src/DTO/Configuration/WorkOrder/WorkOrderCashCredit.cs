/*
 * Totals for a cash and credit report: detail rows and movements, devolution, discount, patient
 * and tax totals, the operations and credits typed from Kernel.Entities.Operation, and final_total
 * as text.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderCashCredit
    {
        public List<WorkOrderDetailCash> WorkOrderDetailCash { get; set; }
        public List<ListMovement> ListMovement { get; set; }
        /// <summary>
        /// total_devolution and total_iva are double while total_discount is decimal, so summing
        /// them together needs conversions.
        /// </summary>
        public double total_devolution { get; set; }
        public decimal total_discount { get; set; }
        public int total_patien { get; set; }
        public double total_iva { get; set; }
        // DetailCreditCash: the receipts, the credits by currency and the total in pesos.
        public List<Kernel.Entities.Operation.WorkOrderDetailCut> operations { get; set; }
        public List<Kernel.Entities.Operation.WorkOrderDetailCredit> credits { get; set; }
        public string final_total { get; set; }
    }
}
