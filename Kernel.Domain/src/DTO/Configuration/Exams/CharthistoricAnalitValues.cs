/*
 * Chart data for historic analyte values: category labels plus float series.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;

public class CharthistoricAnalitValues
{
    public List<string>? Categories { get; set; }
    public List<ListChartSeriesViewModel<float>>? Series { get; set; }
}
