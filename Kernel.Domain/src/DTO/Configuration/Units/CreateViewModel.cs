/*
 * Input for a new unit: unit text of 3 to 512 characters and an abbreviation of 1 to 50.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Units
{
    public class CreateViewModel
    {
        [Required]
        [StringLength(512, MinimumLength = 3, ErrorMessage = "La unidad no debe de tener más de 512 caracteres, ni menos de 3 caracteres.")]
        public string unit { get; set; }

        /// <summary>
        /// A 51-character abbreviation fails while "mg" passes; blank fails through Required.
        /// </summary>
        [Required]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "La abreviación no debe de tener más de 50 caracteres, ni menos de 1 caracteres.")]
        public string abbreviation { get; set; }
    }
}
