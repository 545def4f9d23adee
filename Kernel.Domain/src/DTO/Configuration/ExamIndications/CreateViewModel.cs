/*
 * Creates an exam indication from its text, which RequiredAttribute rejects when null, empty or
 * blank.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.ExamIndications
{
    public class CreateViewModel
    {
        [Required]
        public string indication { get; set; }

    }
}
