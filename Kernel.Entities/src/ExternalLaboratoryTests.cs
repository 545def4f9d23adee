/*
 * Links an external laboratory to an exam and/or a profile through nullable keys. Each key is tied
 * to its navigation by a ForeignKey attribute. Price rows point back here by
 * id_external_laboratory_test.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class ExternalLaboratoryTests : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_external_laboratory_test { set; get; }
        [Required]
        public int id_external_laboratory { set; get; }
        /// <summary>
        /// id_exam and id_profile are both nullable, and the class sets no rule between them, so a
        /// row may hold one, both or neither.
        /// </summary>
        public int? id_exam { set; get; }
        public int? id_profile { set; get; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }

        [ForeignKey("id_external_laboratory")]
        public ExternalLaboratories? ExternalLaboratories { get; set; }

        [ForeignKey("id_exam")]
        public Exam? Exam { get; set; }

        [ForeignKey("id_profile")]
        public Profile? Profile { get; set; }
    }
}
