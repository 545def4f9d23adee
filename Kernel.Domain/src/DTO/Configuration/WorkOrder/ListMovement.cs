/*
 * One payment-method movement: the method id, an optional method name, and an amount held as a
 * double.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListMovement
    {
        public int id_pay_method { get; set; }
        public string? pay_method { get; set; }
        public double amount { get; set; }
    }
}
