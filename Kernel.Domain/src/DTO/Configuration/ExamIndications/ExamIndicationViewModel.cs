/*
 * An exam indication by id and text. Required on the int id always passes because an int cannot be
 * null.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.ExamIndications
{
    public class ExamIndicationViewModel
    {
        [Required]
        public int id_exam_indication { get; set; }
        [Required]
        public string indication { get; set; }
    }
}
