/*
 * Ties a work order and one of its exams to a list of ListRefused entries.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ListAcceptRefused
    {
        public int id_work_order { get; set; }
        public int id_work_order_exam { get; set; }
        public List<ListRefused> list_refusedTracking { get; set; }
    }
}
