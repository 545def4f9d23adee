/*
 * Maps the days_of_week text and the time window in which an external laboratory receives a given
 * exam. id_exam and id_external_laboratory are the keys behind the Exam and ExternalLaboratories
 * navigations.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class ExternalLaboratoryTestReceptions : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_external_laboratory_test_reception { set; get; }
        [Required]
        public int id_external_laboratory { set; get; }
        [Required]
        public int id_exam { set; get; }
        /// <summary>
        /// Unlike the price row, days_of_week here is non-nullable and marked Required, so
        /// validation rejects null.
        /// </summary>
        [Required]
        public string days_of_week { set; get; }
        /// <summary>
        /// from and to are TimeSpan values with no date part.
        /// </summary>
        [Required]
        public TimeSpan from { set; get; }
        [Required]
        public TimeSpan to { set; get; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }

        [ForeignKey("id_exam")]
        public Exam? Exam { get; set; }

        [ForeignKey("id_external_laboratory")]
        public ExternalLaboratories? ExternalLaboratories { get; set; }
    }
}
