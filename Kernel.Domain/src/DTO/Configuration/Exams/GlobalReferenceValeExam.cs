/*
 * Pairs an exam id with a reference value held as text.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class GlobalReferenceValeExam
    {
        public int id_exam { get; set; }
        public string reference_value { get; set; }
    }
}
