/*
 * One work-order exam by id and name, with a check_release_double flag that is false until set.
 */
namespace Kernel.Domain.DTO.Configuration.ProcessExam
{
    public class ItemExam
    {
        public int id_work_order_exam { get; set; }
        public int id_exam { get; set; }
        public string name { get; set; }
        public bool check_release_double { get; set; }
    }
}
