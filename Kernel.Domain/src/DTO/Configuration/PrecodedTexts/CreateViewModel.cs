/*
 * Carries a new precoded text for validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.PrecodedTexts
{
    public class CreateViewModel
    {
        /// <summary>
        /// Range starting at 1 rejects 0, which is the value an omitted type id binds to.
        /// </summary>
        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_type_precoded_text { get; set; }

        /// <summary>
        /// Lengths from 3 to 512 inclusive pass: "abc" is accepted and "ab" is rejected.
        /// </summary>
        [Required]
        [StringLength(512, MinimumLength = 3, ErrorMessage = "El texto debe de ser mayor a 3 caracteres y menor a 512.")]
        public string text { get; set; }
    }
}
