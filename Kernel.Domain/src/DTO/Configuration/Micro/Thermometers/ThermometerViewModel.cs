/*
 * A thermometer with its id and the creation fields. Its correction_factor is a decimal, the same
 * type as factor_correction on a sample detail.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Micro.Thermometers
{
    public class ThermometerViewModel
    {
        public int id_thermometer { get; set; }
        public string name_thermometer { get; set; }
        public string abbreviation { get; set; }
        public string internal_thermometer { get; set; }
        public decimal correction_factor { get; set; }
        public DateTime calibration_date { get; set; }
    }
}
