/*
 * A named chart series whose data items may be of any type T.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ListChartSeriesViewModel<T>
    {
        public string name { get; set; }
        public List<T> data { get; set; }
    }
}
