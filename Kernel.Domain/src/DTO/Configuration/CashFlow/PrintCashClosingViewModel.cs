/*
 * Cash closing print data made of work order detail lines, movements and totals. total_devolution
 * is a double while total_discount is a decimal, so combining them needs an explicit conversion.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.CashFlow
{
    public class PrintCashClosingViewModel
    {
        public List<WorkOrderDetailCash> WorkOrderDetailCash { get; set; }
        public List<ListMovement> ListMovements { get; set; }
        public double total_devolution { get; set; }
        public decimal total_discount { get; set; }
        public int total_patien { get; set; }
        public string name_branch { get; set; }
    }
}
