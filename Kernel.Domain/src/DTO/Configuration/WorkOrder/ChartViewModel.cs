/*
 * Shapes chart data: ChartSeriesViewModel<T> names one series of T values, and
 * ChartWorkOrderUrgentCriticModel holds category labels with integer series.
 */
#nullable disable
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ChartSeriesViewModel<T>
    {
        public string name { get; set; }
        public List<T> data { get; set; }
    }
    public class ChartWorkOrderUrgentCriticModel
    {
        public List<string> Categories { get; set; }
        public List<ChartSeriesViewModel<int>> Series { get; set; }
    }
}
