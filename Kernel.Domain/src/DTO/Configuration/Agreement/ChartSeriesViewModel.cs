/*
 * Holds one named chart series of generic values, with both the name and the data marked Required.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ChartSeriesViewModel<T>
    {
        [Required]
        public string name { get; set; }

        [Required]
        public List<T> data { get; set; }
    }
}
