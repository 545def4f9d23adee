/*
 * Names one validation to remove by a type string, optional exam and profile ids, and an exam
 * name.
 */
namespace Kernel.Domain.DTO.Configuration.ProcessExam
{
    public class ListRemoveValidation
    {
        public string type { get; set; }
        public int? id_work_order_exam { get; set; }
        public int? id_work_order_profile { get; set; }
        public string exam { get; set; }
    }
}
