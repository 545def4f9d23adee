/*
 * Sets the method id for one exam of a work order.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class UpdateMethodExamView
    {
        public int id_work_order_exam { get; set; }
        public int id_method { get; set; }
    }
}
