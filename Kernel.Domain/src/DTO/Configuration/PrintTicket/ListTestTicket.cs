/*
 * One test line on a ticket. id_exam and id_profile are both nullable, so nothing here forces a
 * line to name exactly one of them.
 */
namespace Kernel.Domain.DTO.Configuration.PrintTicket
{
    public class ListTestTicket
    {
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public double price { get; set; }
        public double discount { get; set; }
        public double tax { get; set; }
        public double urgent_price { get; set; }
        public string delivery_time { get; set; }
    }
}
