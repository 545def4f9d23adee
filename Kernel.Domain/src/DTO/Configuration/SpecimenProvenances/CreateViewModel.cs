/*
 * Input for creating a specimen provenance; name and abbreviation must each hold non-blank text to
 * pass Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SpecimenProvenances
{
    public class CreateViewModel
    {
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
    }
}
