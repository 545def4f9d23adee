/*
 * Describes one report by id, name, description and link. The Required int id always passes, so
 * any of the string fields may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Pbi
{
    public class BiReport
    {
        [Required]
        public int id_pbi_report { get; set; }
        public string report { get; set; }
        public string description { get; set; }
        public string link { get; set; }
    }
}
