/*
 * Update input for a commercial line. [Required] on id_commercial_line never fails, since an int
 * is never null, so an id of 0 passes validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.CommercialLine
{
    public class UpdateViewModel
    {
        public int id_dalvetix_commercial_line { get; set; }
        [Required]
        public int id_commercial_line { get; set; }
        [Required]
        public string short_name { get; set; }
        [Required]
        public string long_name { get; set; }
        [Required]
        public string rfc { get; set; }
        [Required]
        public string theme_color { get; set; }
    }
}
