/*
 * Same shape as ListAcceptRefused, but its list holds ListRefused2, which lacks both is_send
 * flags.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ListAcceptRefused2
    {
        public int id_work_order { get; set; }
        public int id_work_order_exam { get; set; }
        public List<ListRefused2> list_refusedTracking { get; set; }
    }
}
