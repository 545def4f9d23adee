/*
 * Carries a subsection with its parent section's id and that section's name in section; name and
 * section must be non-blank, while abbreviation has no attribute and may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SubSection
{
    public class SubSectionViewModel
    {
        #region PROPERTIES
        [Required]
        public int id_subsection { get; set; }
        [Required]
        public int id_section { get; set; }
        [Required]
        public string section { get; set; }
        [Required]
        public string name { get; set; }
        public string abbreviation { get; set; }
        #endregion

    }
}
