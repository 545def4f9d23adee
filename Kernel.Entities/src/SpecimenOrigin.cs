/*
 * Names a specimen origin by combining a specimen, a provenance and a transport type, with an
 * optional preparation for that transport. Each of these is reachable through its own navigation
 * property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class SpecimenOrigin : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_specimen_origin { get; set; }
        [Required]
        public int id_specimen { get; set; }
        [Required]
        public int id_specimen_provenance { get; set; }
        [Required]
        public int id_type_transport { get; set; }
        /// <summary>
        /// Only this foreign key is nullable, so PreparationTypeTransport may be null while the
        /// other three links must point to existing rows.
        /// </summary>
        public int? id_preparation_type_transport { get; set; }
        /// <summary>
        /// name and abbreviation have nullable types yet are marked [Required], so validation
        /// rejects null or empty values for both.
        /// </summary>
        [Required]
        public string? name { get; set; }
        [Required]
        public string? abbreviation { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }


        // RELATIONS
        [ForeignKey("id_specimen")]
        public Specimen Specimen { get; set; }
        [ForeignKey("id_specimen_provenance")]
        public SpecimenProvenance SpecimenProvenance { get; set; }
        [ForeignKey("id_type_transport")]
        public TypeTransport TypeTransport { get; set; }
        [ForeignKey("id_preparation_type_transport")]
        public PreparationTypeTransport PreparationTypeTransport { get; set; }
    }
}
