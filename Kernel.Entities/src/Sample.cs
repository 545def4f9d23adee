/*
 * Records one sample taken for a user, keyed by nim, with start and end times for the ci, sampling
 * and quiz steps and an optional cancellation reason. SampleQuiz rows point back to it through
 * id_sample.
 */
using Kernel.Entities.Security;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Sample : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_sample { get; set; }
        [Required]
        public int id_user { get; set; }
        public int? id_cancellation_reazon_sample { get; set; }
        /// <summary>
        /// [Required] rejects null and, by default, empty strings during validation even though the
        /// type is nullable, so nim must be filled for a Sample to pass validation.
        /// </summary>
        [Required]
        public string? nim { get; set; }
        public string? name { get; set; }
        public string? surnames { get; set; }
        public string? comments { get; set; }
        [Required]
        public DateTime init_time { get; set; }
        /// <summary>
        /// Of the times, only init_time is non-nullable; each init/end pair and end_time stay null
        /// until set, so a row can be saved before any step has run.
        /// </summary>
        public DateTime? ci_init { get; set; }
        public DateTime? ci_end { get; set; }
        public DateTime? sampling_init { get; set; }
        public DateTime? sampling_end { get; set; }
        public DateTime? quiz_init { get; set; }
        public DateTime? quiz_end { get; set; }
        public DateTime? end_time { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }


        // RELACIONES
        [ForeignKey("id_user")]
        public User User { get; set; }
        /// <summary>
        /// id_cancellation_reazon_sample is nullable, so this link is optional and stays null for a
        /// sample with no cancellation reason.
        /// </summary>
        [ForeignKey("id_cancellation_reazon_sample")]
        public CancellationReazonSample CancellationReazonSample { get; set; }


    }
}
