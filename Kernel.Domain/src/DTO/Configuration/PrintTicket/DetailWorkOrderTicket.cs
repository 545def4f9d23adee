/*
 * Four double amounts for a ticket: price, discount, tax and urgency, each 0 until set.
 */
namespace Kernel.Domain.DTO.Configuration.PrintTicket
{
    public class DetailWorkOrderTicket
    {
        public double price { get; set; }
        public double discount { get; set; }
        public double tax { get; set; }
        public double urgency { get; set; }
    }
}
