/*
 * Global cash flow input with total and deposit amounts; is_global is nullable, so it can be
 * absent rather than false.
 */
namespace Kernel.Domain.DTO.Configuration.CashFlow
{
    public class CreateViewModelGlobal
    {
        public string comments { get; set; }
        public decimal total_amount { get; set; }
        public decimal amount_deposit { get; set; }
        public bool? is_global { get; set; }
        public int id_branch { get; set; }
        public int id_cash_flow { get; set; }
    }
}
