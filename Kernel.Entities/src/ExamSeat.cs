/*
 * Per exam and commercial line, a gold-membership amount and status flag, keyed on both ids.
 */
namespace Kernel.Entities.Configuration
{
    public class ExamSeat
    {
        public int id_commercial_line { get; set; }
        public int id_exam { get; set; }
        public decimal gold_membership { get; set; }
        public bool status { get; set; }
    }
}
