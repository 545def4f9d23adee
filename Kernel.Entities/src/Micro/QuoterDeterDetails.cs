/*
 * Links a quotation, a quoted determination and a quoted sample type in one row, with all three
 * required, plus an optional first name, paternal and maternal surnames of a person, and
 * timestamps.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;


namespace Kernel.Entities.Configuration.Micro
{
    public class QuoterDeterDetails : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_quoter_deter_detail { get; set; }
        [Required]
        public int id_quoter { get; set; }
        [Required]
        public int id_quoter_determination { get; set; }
        [Required]
        public int id_quoter_type_samples { get; set; }
        public string? name_human { get; set; }
        public string? paternal_surname_human { get; set; }
        public string? maternal_surname_human { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_quoter")]
        public Quoter? Quoters { get; set; }

        /// <summary>
        /// Navigation names differ from their types, so queries must use Quoters, Determinaciones
        /// and sample_types exactly as written.
        /// </summary>
        [ForeignKey("id_quoter_determination")]
        public QuoterDeterminations? Determinaciones { get; set; }

        [ForeignKey("id_quoter_type_samples")]
        public QuoterTypeSamples? sample_types { get; set; }

    }
}
