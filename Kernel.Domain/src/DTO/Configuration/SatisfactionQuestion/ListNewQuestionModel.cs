/*
 * Creates a satisfaction question with its answer options, and Required can only fail on the
 * question text, since the int and bool fields always hold a value.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SatisfactionQuestion
{
    public class ListNewQuestionModel
    {
        [Required]
        public string question { get; set; }

        [Required]
        public int type { get; set; }
        [Required]
        public bool required { get; set; }

        [Required]
        public bool visibility { get; set; }

        public List<ListNewQuestionReagent> ListReagents { get; set; }
    }
}
