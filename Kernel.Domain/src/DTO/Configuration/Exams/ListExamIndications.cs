/*
 * An exam indication by id and text; ExamWhitPrice holds a list of these.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ListExamIndications
    {
        public int id_exam_indication { get; set; }
        public string indication { get; set; }

    }
}
