/*
 * Branch creation input, with the logo, signature image and background sent as IFormFile parts of
 * a form post rather than the strings and byte arrays that BranchViewModel holds; it carries no
 * validation attributes.
 */
using Microsoft.AspNetCore.Http;

namespace Kernel.Domain.DTO.Configuration.Branches
{
    public class CreateViewModel
    {
        /// <summary>
        /// Nullable, unlike id_dalvetix_commercial_line, which reads as 0 when omitted.
        /// </summary>
        public int? id_commercial_line { get; set; }
        public int id_dalvetix_commercial_line { get; set; }
        /// <summary>
        /// id_dalvetix_branch is nullable, while id_dalvetix_commercial_line is not.
        /// </summary>
        public int? id_dalvetix_branch { get; set; }
        public int id_state { get; set; }
        public int id_municipality { get; set; }
        public string name { get; set; }
        public string? code { get; set; }
        public string number_phone { get; set; }
        public string email { get; set; }
        public string address { get; set; }
        public string colony { get; set; }
        public int? cp { get; set; }
        public string? url { get; set; }
        /// <summary>
        /// logo is a non-nullable IFormFile while image_firm and background_image are nullable, so
        /// only the logo is annotated as always present.
        /// </summary>
        public IFormFile logo { get; set; }
        public string name_responsible { get; set; }
        public string certificate { get; set; }
        public string? roleUser_responsible { get; set; }
        public IFormFile? image_firm { get; set; }
        public bool toma { get; set; }
        public IFormFile? background_image { get; set; }
        public string? whatsapp_phone { get; set; }
    }
}
