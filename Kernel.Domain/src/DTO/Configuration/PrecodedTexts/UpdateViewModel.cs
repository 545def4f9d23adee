/*
 * Carries an edit to a precoded text, with the same type and text rules as CreateViewModel.
 * Required never fails on the int id, so id 0 passes.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.PrecodedTexts
{
    public class UpdateViewModel
    {
        [Required]
        public int id_precoded_text { get; set; }

        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_type_precoded_text { get; set; }

        [Required]
        [StringLength(512, MinimumLength = 3, ErrorMessage = "El texto debe de ser mayor a 3 caracteres y menor a 512.")]
        public string text { get; set; }
    }
}
