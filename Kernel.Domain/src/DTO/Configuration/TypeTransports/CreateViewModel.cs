/*
 * Input for a new transport type with name, abbreviation and code, each required and
 * length-bounded.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.TypeTransports
{
    public class CreateViewModel
    {
        /// <summary>
        /// Name takes 3 to 512 characters, so "ab" fails and "tube" passes.
        /// </summary>
        [Required]
        [StringLength(512, MinimumLength = 3, ErrorMessage = "El nombre no debe de tener más de 512 caracteres, ni menos de 3 caracteres.")]
        public string name { get; set; }

        /// <summary>
        /// StringLength alone accepts null, so Required is what rejects null or blank text; one
        /// character passes.
        /// </summary>
        [Required]
        [StringLength(512, MinimumLength = 1, ErrorMessage = "La breviatura debe tener más de 1 caracter y menos de 512.")]
        public string abbreviation { get; set; }

        /// <summary>
        /// Same bounds as abbreviation: 1 to 512 characters.
        /// </summary>
        [Required]
        [StringLength(512, MinimumLength = 1, ErrorMessage = "El code debe tener más de 1 caracter y menos de 512.")]
        public string code { get; set; }
    }
}
