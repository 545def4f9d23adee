/*
 * Decimal price of an exam within one research project, held by ids.
 */
namespace Kernel.Entities.Configuration
{
    public class CostExam
    {
        public int id_exam { get; set; }
        public int id_research_project { get; set; }
        public decimal price { get; set; }
    }
}
