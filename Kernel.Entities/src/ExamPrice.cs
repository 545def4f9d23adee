/*
 * Exam–commercial-line pair; DbContextKernel keys it on both ids together.
 */
namespace Kernel.Entities.Configuration
{
    public class ExamPrice
    {
        public int id_commercial_line { get; set; }
        public int id_exam { get; set; }
    }
}
