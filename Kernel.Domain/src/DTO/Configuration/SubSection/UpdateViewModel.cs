/*
 * Update input for a subsection, identified by id_subsection and tied to id_section; name must be
 * non-blank, abbreviation has no check.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SubSection
{
    public class UpdateViewModel
    {
        #region PROPERTIES
        [Required]
        public int id_subsection { get; set; }
        [Required]
        public int id_section { get; set; }
        [Required]
        public string name { get; set; }
        public string abbreviation { get; set; }
        #endregion
    }
}
