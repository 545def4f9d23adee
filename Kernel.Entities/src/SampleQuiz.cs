/*
 * Stores the five answers a user gave for a sample, linked by id_sample to Sample and by id_user
 * to User. Both ids are non-nullable, so every quiz row needs both parents.
 */
using Kernel.Entities.Security;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class SampleQuiz : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_sample_quiz { get; set; }
        [Required]
        public int id_sample { get; set; }
        [Required]
        public int id_user { get; set; }
        [Required]
        public string? nim { get; set; }
        /// <summary>
        /// All five answers are [Required], so validation rejects a quiz with any answer null or
        /// empty. The answers are plain strings with no link to SatisfactionQuestion.
        /// </summary>
        [Required]
        public string? question_1 { get; set; }
        [Required]
        public string? question_2 { get; set; }
        [Required]
        public string? question_3 { get; set; }
        [Required]
        public string? question_4 { get; set; }
        [Required]
        public string? question_5 { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }


        // RELACIONES
        [ForeignKey("id_user")]
        public User User { get; set; }
        [ForeignKey("id_sample")]
        public Sample Sample { get; set; }
    }
}
