/*
 * Carries one specimen with its id_specimen, name and abbreviation; Required makes null, empty or
 * whitespace text fail validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Specimen
{
    public class SpecimenViewModel
    {
        [Required]
        public int id_specimen { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
    }
}
