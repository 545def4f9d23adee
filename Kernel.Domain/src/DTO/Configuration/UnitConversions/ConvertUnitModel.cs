/*
 * Request to convert a numeric value from one unit id to another, validated by data annotations.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.UnitConversions
{
    public class ConvertUnitModel
    {
        /// <summary>
        /// Range from 1 keeps ids positive, so 0 or -3 fails; {0}, {1} and {2} in the message
        /// become the field name, 1 and int.MaxValue.
        /// </summary>
        [Required(ErrorMessage = "La unidad origen es necesaria.")]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_unit_from { get; set; }

        [Required(ErrorMessage = "La unidad de destino es necesaria.")]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_unit_to { get; set; }

        /// <summary>
        /// value must be at least 1, so 0.5 fails while 1 and 250.0 pass.
        /// </summary>
        [Range(1d, double.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public double value { get; set; }
    }
}
