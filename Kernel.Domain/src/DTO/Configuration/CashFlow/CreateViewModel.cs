/*
 * Cash flow entry input with comments, two decimal amounts, optional first and last work order
 * ids, and the branch.
 */
namespace Kernel.Domain.DTO.Configuration.CashFlow
{
    public class CreateViewModel
    {
        public string comments { get; set; }
        public decimal amount { get; set; }
        public decimal capture_amount { get; set; }
        public int? id_work_order_first { get; set; }
        public int? id_work_order_last { get; set; }
        public int id_branch { get; set; }
    }
}
