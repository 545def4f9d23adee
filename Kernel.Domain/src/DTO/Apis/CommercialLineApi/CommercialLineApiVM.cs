/*
 * The create and update payloads for a commercial line are identical field for field. Both require
 * long_name and rfc under model validation, and both key the line by its external id.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Apis.CommercialLineApi
{
    public class CreateViewModelApi
    {
        public int id_dalvetix_commercial_line { get; set; }
        [Required]
        public string long_name { get; set; }
        [Required]
        public string rfc { get; set; }
    }

    public class UpdateViewModelApi
    {
        public int id_dalvetix_commercial_line { get; set; }
        [Required]
        public string long_name { get; set; }
        [Required]
        public string rfc { get; set; }
    }
}
