/*
 * Input for a new commercial line; the names, RFC and theme color are [Required], which rejects
 * null, empty or whitespace strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.CommercialLine
{
    public class CreateViewModel
    {
        public int id_dalvetix_commercial_line { get; set; }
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
