/*
 * A stored conversion: its id, both unit ids with their names and abbreviations, and the factor.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.UnitConversions
{
    public class UnitConversionViewModel
    {
        /// <summary>
        /// All three ids must be at least 1, so 0 fails each Range check.
        /// </summary>
        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_unit_conversion { get; set; }

        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_unit_from { get; set; }

        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_unit_to { get; set; }

        /// <summary>
        /// Display text for the two units, with no validation.
        /// </summary>
        public string name_unit_from { get; set; }
        public string name_unit_to { get; set; }
        public string abbreviation_unit_from { get; set; }
        public string abbreviation_unit_to { get; set; }
        /// <summary>
        /// Unlike the create and update inputs, conversion_factor here has no Range, so a negative
        /// factor passes.
        /// </summary>
        public double conversion_factor { get; set; }
    }
}
