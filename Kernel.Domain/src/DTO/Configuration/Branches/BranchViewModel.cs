/*
 * Full branch record with commercial line, state and municipality, contact, address, responsible
 * person and image data, checked by DataAnnotations attributes when bound.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Branches
{
    public class BranchViewModel
    {
        /// <summary>
        /// [Required] on an int never fails, because RequiredAttribute only rejects null or blank
        /// strings, so an id of 0 still passes.
        /// </summary>
        [Required]
        public int id_branch { get; set; }
        [Required]
        public int id_commercial_line { get; set; }
        [Required]
        public int id_state { get; set; }
        public int? id_municipality { get; set; }
        /// <summary>
        /// On strings, [Required] rejects null, empty and whitespace-only values by default.
        /// </summary>
        [Required]
        public string name { get; set; }
        public string? code { get; set; }
        [Required]
        public string number_phone { get; set; }
        [Required]
        public string email { get; set; }
        [Required]
        public string address { get; set; }
        [Required]
        public string colony { get; set; }
        public int? cp { get; set; }
        public string? url { get; set; }
        [Required]
        public string name_responsible { get; set; }
        [Required]
        public string certificate { get; set; }
        public string? image_firm { get; set; }
        public bool toma { get; set; }
        public string? background_image { get; set; }
        public string? status { get; set; }
        public string? roleUser_responsible { get; set; }
        /// <summary>
        /// Image bytes sit beside the string fields image_firm and background_image, and the class
        /// holds both forms without tying them together.
        /// </summary>
        public byte[]? imgLogo { get; set; }
        public byte[]? imgFirma { get; set; }
        public byte[]? imgBackground { get; set; }
        public string name_short_commercial_line { get; set; }
        public string name_long_commercial_line { get; set; }
        public string rfc { get; set; }
        public string? whatsapp_phone { get; set; }

    }
}
