/*
 * Carries only the id of an exam indication.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class IndicationsView
    {
        public int id_exam_indication { get; set; }
    }
}
