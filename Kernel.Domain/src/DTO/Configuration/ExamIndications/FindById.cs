/*
 * Returns the id and text of one exam indication.
 */
namespace Kernel.Domain.DTO.Configuration.ExamIndications
{
    public class FindById
    {
        public int id_exam_indication { get; set; }
        public string indication { get; set; }
    }
}
