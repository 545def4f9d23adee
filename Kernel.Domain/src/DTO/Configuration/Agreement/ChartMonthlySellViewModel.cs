/*
 * Shapes monthly sales for a chart. Categories holds the axis labels, and each
 * ChartDataMonthlySell entry holds a name with its list of values. salesGlobal carries the overall
 * total, and the generic series type is used here with decimal.
 */
using Kernel.Domain.DTO.Configuration.CommercialLine;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ChartMonthlySell
    {
        [Required]
        public List<string> Categories { get; set; }

        [Required]
        public List<ChartDataMonthlySell<decimal>> Series { get; set; }

        [Required]
        [Column(TypeName = "18,2")]
        public decimal salesGlobal { get; set; }
    }

    public class ChartDataMonthlySell<T>
    {
        [Required]
        public string name { get; set; }

        public List<T> data { get; set; }
    }
}
