/*
 * Links an exam to an optional profile, with a percentage, a gold membership discount and a print
 * position. It owns the commercial-line rows whose ProfileExam navigation points back here.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class ProfileExam
    {
        public int id_profile_exam { get; set; }
        public decimal discount_gold_membership { get; set; }
        public int id_exam { get; set; }
        /// <summary>
        /// Nullable, so the Profile navigation may be empty. is_profile is a separate flag and is
        /// not derived from this id.
        /// </summary>
        public int? id_profile { get; set; }
        public bool is_profile { get; set; }
        public decimal percentage { get; set; }
        public int? position_print { get; set; }

        [ForeignKey("id_exam")] public Exam? Exam { get; set; }
        [ForeignKey("id_profile")] public Profile? Profile { get; set; }
        public ICollection<ProfileExamCommercialLines>? ProfileExamCommercialLines { get; set; }
    }
}
