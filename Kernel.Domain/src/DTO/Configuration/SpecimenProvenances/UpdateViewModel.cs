/*
 * Update input for a specimen provenance: id_specimen_provenance selects the record, while name
 * and abbreviation must be non-blank text.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SpecimenProvenances
{
    public class UpdateViewModel
    {
        [Required]
        public int id_specimen_provenance { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
    }
}
