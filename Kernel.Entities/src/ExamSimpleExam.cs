/*
 * Pairs an exam with a simple exam; both ids form the key.
 */
namespace Kernel.Entities.Configuration
{
    public class ExamSimpleExam
    {
        public int id_exam { get; set; }
        public int id_simple_exam { get; set; }
    }
}
