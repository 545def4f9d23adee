/*
 * Updates the text of the exam indication given by id_exam_indication.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.ExamIndications
{
    public class UpdateViewModel
    {
        [Required]
        public int id_exam_indication { get; set; }

        [Required]
        public string indication { get; set; }
    }
}
