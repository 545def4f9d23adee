/*
 * Minimal subsection pair of id_subsection and name, where name is rejected when null, empty or
 * whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SubSection
{
    public class SubSectionToViewModel
    {
        #region PROPERTIES
        [Required]
        public int id_subsection { get; set; }
        [Required]
        public string name { get; set; }
        #endregion
    }
}
