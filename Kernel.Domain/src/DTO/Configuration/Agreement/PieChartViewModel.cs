/*
 * Pie chart data: Labels and Series hold names and decimal values, all Required, with totalGlobal
 * as the overall total.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class PieChartViewModel
    {
        [Required]
        public List<string> Labels { get; set; }

        [Required]
        public List<decimal> Series { get; set; }

        [Required]
        [Column(TypeName = "18,2")]
        public decimal totalGlobal { get; set; }
    }
}
