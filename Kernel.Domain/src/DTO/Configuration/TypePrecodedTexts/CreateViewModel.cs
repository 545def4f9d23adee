/*
 * Input for a new precoded text type; name must be 3 to 512 characters, so "AB" fails and null
 * fails through Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.TypePrecodedTexts
{
    public class CreateViewModel
    {
        [Required]
        [StringLength(512, MinimumLength = 3, ErrorMessage = "El nombre no debe de tener más de 512 caracteres, ni menos de 3 caracteres.")]
        public string name { get; set; }
    }
}
