/*
 * Describes one collected sample in a quotation: it must reference a quoted sample type and may
 * link to a sampling visit, site, site area, sample type, sample, patient and thermometer, with
 * readings, received-condition fields, collection date and the shared timestamps.
 */
using System.ComponentModel.DataAnnotations.Schema;


namespace Kernel.Entities.Configuration.Micro
{
    public class DetailSample : ICreate, IUpdate, ISoftDelete
    {
        public int id_mic_detail_sample { get; set; }
        public int id_quoter_type_sample { get; set; }
        public int? id_mic_sampling { get; set; }
        public int? id_mic_site { get; set; }
        public int? id_mic_site_areas { get; set; }
        public int? id_mic_type_sample { get; set; }
        public int? id_mic_sample { get; set; }
        public int? id_patient { get; set; }
        /// <summary>
        /// Stored as a plain id with no navigation property, unlike the other links.
        /// </summary>
        public int? id_thermometer { get; set; }
        public string? temperature { get; set; }
        /// <summary>
        /// A nullable decimal kept next to the thermometer id; the Thermometer record also carries
        /// its own correction_factor.
        /// </summary>
        public decimal? factor_correction { get; set; }
        public string? quantity { get; set; }
        public string? observations { get; set; }
        /// <summary>
        /// Nullable, so unset differs from false.
        /// </summary>
        public bool? not_collected { get; set; }
        /// <summary>
        /// These _send fields are all nullable strings, including the temperature values, so
        /// nothing here checks their format.
        /// </summary>
        public string? temperature_send { get; set; }
        public string? temperature_corrected_send { get; set; }
        public string? comply_temperature_send { get; set; }
        public string? identification_send { get; set; }
        public string? container_send { get; set; }
        public string? quantity_send { get; set; }
        public string? mark_and_lot_send { get; set; }
        public string? expiration_send { get; set; }
        public string? comments { get; set; }
        public bool? required_temperature { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime date_collected { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_quoter_type_sample")]
        public QuoterTypeSamples? QuoterTypeSample { get; set; }

        [ForeignKey("id_mic_sampling")]
        public Sampling? Sampling { get; set; }

        [ForeignKey("id_mic_site")]
        public Sites? Sites { get; set; }

        [ForeignKey("id_mic_site_areas")]
        public SitesAreas? SitesAreas { get; set; }

        [ForeignKey("id_mic_type_sample")]
        public TypeSamples? TypeSamples { get; set; }

        [ForeignKey("id_mic_sample")]
        public SampleMic? SampleMic { get; set; }

        [ForeignKey("id_patient")]
        public Patient? Patient { get; set; }

    }
}
