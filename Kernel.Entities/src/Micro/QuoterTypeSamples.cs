/*
 * Describes one sample type entered in a quotation, with a required folio, quotation and sample
 * type, an optional link to an actual sample and a status, plus timestamps.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;


namespace Kernel.Entities.Configuration.Micro
{
    public class QuoterTypeSamples : ICreate, IUpdate, ISoftDelete
    {
        /// <summary>
        /// Referenced as id_quoter_type_sample by DetailSample and as id_quoter_type_samples by
        /// QuoterDeterDetails.
        /// </summary>
        [Required]
        public int id_quoter_type_samples { get; set; }
        [Required]
        public int id_mic_type_sample { get; set; }
        [Required]
        public string folio { get; set; }
        [Required]
        public int id_quoter { get; set; }
        /// <summary>
        /// Nullable, so the SampleMic link is optional.
        /// </summary>
        public int? id_sample { get; set; }
        public int? id_estatus { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_quoter")]
        public Quoter? Quoter { get; set; }

        [ForeignKey("id_sample")]
        public SampleMic? SampleMic { get; set; }

        [ForeignKey("id_mic_type_sample")]
        public TypeSamples? TypeSample { get; set; }

    }
}
