/*
 * Chart data that holds a list of category labels and a list of named int series.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Reports
{
    public class ChartPopularExamsViewModel
    {
        [Required]
        public List<string> Categories { get; set; }
        [Required]
        public List<ApexChartSerieViewModel<int>> Series { get; set; }
    }
}
