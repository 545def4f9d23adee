/*
 * Describes a thermometer with a name, an abbreviation, an internal value, a correction factor and
 * a calibration date; unlike the other entities, it implements no timestamp interfaces.
 */
using System.ComponentModel.DataAnnotations;


namespace Kernel.Entities.Configuration.Micro
{
    public class Thermometer
    {
        public int id_thermometer { get; set; }
        [Required]
        public string name_thermometer { get; set; }
        [Required]
        public string abbreviation { get; set; }
        [Required]
        public string internal_thermometer { get; set; }
        [Required]
        public decimal correction_factor { get; set; }
        [Required]
        public DateTime calibration_date { get; set; }
    }
}
