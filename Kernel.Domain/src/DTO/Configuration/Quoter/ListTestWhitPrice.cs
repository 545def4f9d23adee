/*
 * An exam or profile id with its price id and its price as a double.
 */
namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class ListTestWhitPrice
    {
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        public int id_price { get; set; }
        public double price { get; set; }
    }
}
