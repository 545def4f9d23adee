/*
 * Update input for a conversion identified by id_unit_conversion, with the same unit id and factor
 * checks as CreateViewModel.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.UnitConversions
{
    public class UpdateViewModel
    {
        /// <summary>
        /// Has no Range, unlike the unit ids, so 0 passes validation here.
        /// </summary>
        [Required]
        public int id_unit_conversion { get; set; }

        [Required(ErrorMessage = "La unidad origen es necesaria.")]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_unit_from { get; set; }

        [Required(ErrorMessage = "La unidad de destino es necesaria.")]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_unit_to { get; set; }

        /// <summary>
        /// As in creation, zero passes and negatives fail.
        /// </summary>
        [Required(ErrorMessage = "El factor de conversión es necesario.")]
        [Range(0, double.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public double conversion_factor { get; set; }
    }
}
