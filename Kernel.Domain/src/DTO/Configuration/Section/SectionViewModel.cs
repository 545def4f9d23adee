/*
 * Returns one section with its id, name, abbreviation, flags and status_section. The Required
 * attributes take effect only when it is validated as input, and on id_section any int passes.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Section
{
    public class SectionViewModel
    {
        [Required]
        public int id_section { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
        public bool enable_reception { get; set; }
        public bool enable_racks { get; set; }
        public bool is_imagenology { get; set;}
        public bool is_micro { get; set; }
        public bool status_section { get; set; }
    }
}
