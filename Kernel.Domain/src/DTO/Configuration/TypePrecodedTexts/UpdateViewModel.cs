/*
 * Update input for a precoded text type; name follows the creation rule, so null, blank,
 * 2-character or 513-character text fails.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.TypePrecodedTexts
{
    public class UpdateViewModel
    {
        [Required]
        public int id_type_precoded_text { get; set; }

        [Required]
        [StringLength(512, MinimumLength = 3, ErrorMessage = "El nombre no debe de tener más de 512 caracteres, ni menos de 3 caracteres.")]
        public string name { get; set; }
    }
}
