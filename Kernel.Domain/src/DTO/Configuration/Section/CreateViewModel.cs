/*
 * Creates a section, where Required rejects a null, empty or whitespace name or abbreviation and
 * the four feature flags default to false.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Section
{
    public class CreateViewModel
    {
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
        public bool enable_reception { get; set; }
        public bool enable_racks { get; set; }
        public bool is_imagenology { get; set; }
        public bool is_micro { get; set; }
    }
}
