/*
 * Input for a new conversion between two unit ids with its factor.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.UnitConversions
{
    public class CreateViewModel
    {
        /// <summary>
        /// Both unit ids must be 1 or more, so 0, the int default when the field is absent, fails
        /// the Range check.
        /// </summary>
        [Required(ErrorMessage = "La unidad origen es necesaria.")]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_unit_from { get; set; }

        [Required(ErrorMessage = "La unidad de destino es necesaria.")]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_unit_to { get; set; }

        /// <summary>
        /// Range starts at 0, so a factor of 0 is accepted while -0.5 is rejected.
        /// </summary>
        [Required(ErrorMessage = "El factor de conversión es necesario.")]
        [Range(0, double.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public double conversion_factor { get; set; }
    }
}
