/*
 * Carries a branch update: location, contact and address fields, a responsible person, a
 * certificate, and three uploaded files as IFormFile for the logo, the signature image and the
 * background. The file properties mean this type is bound from multipart form data rather than a
 * JSON body.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Branches
{
    public  class UpdateViewModel
    {
        public int id_dalvetix_branch { get; set; }
        public int id_dalvetix { get; set; }
        public int id_dalvetix_commercial_line { get; set; }
        [Required]
        public int id_branch { get; set; }
        public int? id_commercial_line { get; set; }
        [Required]
        public int id_state { get; set; }
        [Required]
        public int id_municipality { get; set; }
        [Required]
        public string name { get; set; }
        public string code { get; set; }
        [Required]
        public string number_phone { get; set; }
        [Required]
        public string email { get; set; }
        [Required]
        public string address { get; set; }
        [Required]
        public string colony { get; set; }
        [Required]
        public int cp { get; set; }
        
        public string url { get; set; }
        /// <summary>
        /// Each IFormFile is null when the form sends no file under that name, so callers check
        /// before reading it.
        /// </summary>
        public IFormFile logo { get; set; }
        public string name_responsible { get; set; }
        public string roleUser_responsible { get; set; }
        [Required]
        public string certificate { get; set; }
        public IFormFile image_firm { get; set; }
        public bool toma { get; set; }
        public IFormFile background_image { get; set; }
        public string? whatsapp_phone { get; set; }
    }
}
