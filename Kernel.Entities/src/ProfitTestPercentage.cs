/*
 * A decimal profit percentage tied to an exam or a profile. Both ids are nullable.
 */
namespace Kernel.Entities.Configuration
{
    public class ProfitTestPercentage
    {
        public int id_profit_test_percentage { get; set; }
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        public decimal percentage { get; set; }
    }
}
