/*
 * Updates a section by id with the same fields as the create model, and it carries no
 * status_section field.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Section
{
    public class UpdateViewModel
    {
        [Required]
        public int id_section { get; set; }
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
