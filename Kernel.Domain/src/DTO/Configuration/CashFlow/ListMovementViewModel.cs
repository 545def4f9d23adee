/*
 * One payment-method line of a cash movement, with the amount held as a double.
 */
namespace Kernel.Domain.DTO.Configuration.CashFlow
{
    public class ListMovementViewModel
    {
        public int id_pay_method { get; set; }
        public string pay_method { get; set; }
        public double amount { get; set; }
    }
}
