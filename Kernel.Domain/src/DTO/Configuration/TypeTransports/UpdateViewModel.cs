/*
 * Update input for a transport type, with the same text rules as creation.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.TypeTransports
{
    public class UpdateViewModel
    {
        /// <summary>
        /// Has no attributes, so an id left out of the request binds as 0 with no validation error.
        /// </summary>
        public int id_type_transport { get; set; }

        [Required]
        [StringLength(512, MinimumLength = 3, ErrorMessage = "El nombre no debe de tener más de 512 caracteres, ni menos de 3 caracteres.")]
        public string name { get; set; }

        /// <summary>
        /// Abbreviation and code accept 1 to 512 characters; an empty string fails through
        /// Required.
        /// </summary>
        [Required]
        [StringLength(512, MinimumLength = 1, ErrorMessage = "La breviatura debe tener más de 1 caracter y menos de 512.")]
        public string abbreviation { get; set; }

        [Required]
        [StringLength(512, MinimumLength = 1, ErrorMessage = "El code debe tener más de 1 caracter y menos de 512.")]
        public string code { get; set; }
    }
}
