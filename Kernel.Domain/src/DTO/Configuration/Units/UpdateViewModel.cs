/*
 * Update input for a unit chosen by id_unit, with the same length rules as creation.
 */
using Kernel.Entities.Configuration;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Units
{
    public class UpdateViewModel
    {
        [Required]
        public int id_unit { get; set; }

        /// <summary>
        /// 3 to 512 characters: "kg" fails and "mmol" passes; null or blank fails through Required.
        /// </summary>
        [Required]
        [StringLength(512, MinimumLength = 3, ErrorMessage = "La unidad no debe de tener más de 512 caracteres, ni menos de 3 caracteres.")]
        public string unit { get; set; }

        [Required]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "La abreviación no debe de tener más de 50 caracteres, ni menos de 1 caracteres.")]
        public string abbreviation { get; set; }
    }
}
