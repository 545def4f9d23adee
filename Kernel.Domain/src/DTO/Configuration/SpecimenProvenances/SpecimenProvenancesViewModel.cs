/*
 * Carries one specimen provenance by id_specimen_provenance with its name and abbreviation, every
 * property marked Required for annotation-based validation.
 */
using System.ComponentModel.DataAnnotations;


namespace Kernel.Domain.DTO.Configuration.SpecimenProvenances
{
    public class SpecimenProvenancesViewModel
    {
        [Required]
        public int id_specimen_provenance { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
    }
}
