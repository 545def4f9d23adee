/*
 * Wraps a single work-order exam id in an object.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ListWorkOrderExam
    {
        public int id_work_order_exam { get; set; }
    }
}
