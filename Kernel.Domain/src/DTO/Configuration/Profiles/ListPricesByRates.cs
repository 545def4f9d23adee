/*
 * Pairs a commercial line id with a double price.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ListPricesByRates
    {
        public int id_commercial_line { get; set; }
        public double price { get; set; }
    }
}
