/*
 * Input for creating a thermometer: names, an abbreviation, a decimal correction factor and a
 * calibration date, which holds DateTime.MinValue if unset.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Micro.Thermometers
{
    public class CreateThermometerViewModel
    {
        public string name_thermometer { get; set; }
        public string abbreviation { get; set; }
        public string internal_thermometer { get; set; }
        public decimal correction_factor { get; set; }
        public DateTime calibration_date { get; set; }
    }
}
