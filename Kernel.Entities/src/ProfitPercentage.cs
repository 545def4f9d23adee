/*
 * Holds a single profit percentage as a decimal, keyed by its own id.
 */
namespace Kernel.Entities.Configuration
{
    public class ProfitPercentage
    {
        public int id_profit_percentage { get; set; }
        public decimal percentage { get; set; }
    }
}
