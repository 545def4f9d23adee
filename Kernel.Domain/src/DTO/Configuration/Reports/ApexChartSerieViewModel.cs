/*
 * A named chart series whose points are of type T, such as the int series used by
 * ChartPopularExamsViewModel.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Reports
{
    public class ApexChartSerieViewModel<T>
    {
        [Required]
        public string name { get; set; }
        [Required]
        public List<T> data { get; set; }
    }
}
