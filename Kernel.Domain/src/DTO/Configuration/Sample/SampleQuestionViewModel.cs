/*
 * Shaped like SampleEndViewModel but without the user id and the sample end time, and it carries
 * testCI strings and an imageFirm string in place of quiz answers.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class SampleQuestionViewModel
    {
        public string nim { get; set; }
        public DateTime? time_init { get; set; }
        public DateTime? time_end { get; set; }
        public int? cancellation { get; set; }
        public string[] testCI { get; set; }
        public string imageFirm { get; set; }
    }
}
