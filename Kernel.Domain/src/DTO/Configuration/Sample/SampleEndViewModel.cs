/*
 * Carries the close of a sampling: a nim, a user id, three optional timestamps, an optional
 * cancellation number and the quiz answers as a string array.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class SampleEndViewModel
    {
        public string nim { get; set; }

        public int id_user { get; set; }

        public DateTime? time_init { get; set; }
        public DateTime? time_end { get; set; }
        public DateTime? time_end_sample{ get; set; }
        public int? cancellation { get; set; }
        public string[] SampleQuiz { get; set; }
    }
}
