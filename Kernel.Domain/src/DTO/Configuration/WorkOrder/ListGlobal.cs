/*
 * Summarizes one branch cash flow: the recorded amount beside a separately captured amount, pay
 * method, branch name, capturing user, comments and a date string.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListGlobal
    {
        public int id_cash_flow { get; set; }
        public int id_branch { get; set; }
        public decimal amount { get; set; }
        public decimal captureAmount { get; set; }
        public string pay_method { get; set; }
        public string branch { get; set; }
        public string userCapture { get; set; }
        public string comments { get; set; }
        public string fechCashFlow { get; set; }

    }
}
