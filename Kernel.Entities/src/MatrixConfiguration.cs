/*
 * Holds matrix settings for an exam within a research project as plain values: flags, a grouper
 * and a decimal price, with no navigation properties.
 */
namespace Kernel.Entities.Configuration
{
    public class MatrixConfiguration
    {
        public int id_exam { get; set; }
        public int id_research_proyect { get; set; }
        public bool allow_analytes { get; set; }
        public string? grouper { get; set; }
        public bool is_check { get; set; }
        public bool price_complementary { get; set; }
        public decimal PriceMatrixConfiguration { get; set; }
    }
}
