/*
 * Input for creating a subsection under id_section; name must be non-blank, while abbreviation is
 * nullable and unchecked.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SubSection
{
    public class CreateViewModel
    {
        [Required]
        public int id_section { get; set; }
        public string? abbreviation { get; set; }
        [Required]
        public string name { get; set; }
    }
}
