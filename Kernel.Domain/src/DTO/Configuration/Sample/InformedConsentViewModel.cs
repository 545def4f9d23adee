/*
 * Carries a finished informed-consent form: the required nim, an end time, thirteen optional
 * answer strings kept as separate properties rather than a list, and an optional firm string.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class InformedConsentViewModel
    {
        [Required]
        public string nim { get; set; }
        /// <summary>
        /// time_end is a non-nullable DateTime, so if it is never set it stays default(DateTime),
        /// which is DateTime.MinValue, rather than null.
        /// </summary>
        public DateTime time_end { get; set; }
        public string? question_1 { get; set; }
        public string? question_2 { get; set; }
        public string? question_3 { get; set; }
        public string? question_4 { get; set; }
        public string? question_5 { get; set; }
        public string? question_6 { get; set; }
        public string? question_7 { get; set; }
        public string? question_8 { get; set; }
        public string? question_9 { get; set;}
        public string? question_10 { get; set; }
        public string? question_11 { get; set; }
        public string? question_12 { get; set; }
        public string? question_13 { get; set; }
        public string? firm { get; set; }
    }
}
