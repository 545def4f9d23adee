/*
 * One historic cash flow entry: capturing user id, total and deposit amounts as decimals, a date
 * string, and the cash flow id.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListHistoricGlobal
    {
        public int id_user_capture { get; set; }
        public decimal total_amount { get; set; }
        public decimal amount_deposit { get; set; }
        public string fech { get; set; }
        public int id_cash_flow { get; set; }
    }
}
