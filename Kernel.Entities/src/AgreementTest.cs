/*
 * Test entry of an agreement that points optionally to an exam or a profile, and carries its own
 * sample count and price ranges.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AgreementTest
    {
        public int id_agreement_test { get; set; }
        public int? cant_sample { get; set; }
        public int id_agreement { get; set; }
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        public int id_test { get; set; }

        [ForeignKey("id_agreement")] public Agreement? Agreement { get; set; }
        /// <summary>
        /// A ForeignKey on a collection names the column on the dependent side, so the
        /// AgreementTestRange rows with a matching id_agreement_test make up this list.
        /// </summary>
        [ForeignKey("id_agreement_test")] public ICollection<AgreementTestRange>? AgreementTestRanges { get; set; }
        [ForeignKey("id_exam")] public Exam? Exam { get; set; }
        [ForeignKey("id_profile")] public Profile? Profile { get; set; }
    }
}
