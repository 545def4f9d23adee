/*
 * Target unit of a conversion: id_unit_to must be at least 1, and its name and abbreviation are
 * unchecked text.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.UnitConversions
{
    public class UnitToViewModel
    {
        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_unit_to { get; set; }
        public string name_unit_to { get; set; }
        public string abbreviation_unit_to { get; set; }
    }
}
