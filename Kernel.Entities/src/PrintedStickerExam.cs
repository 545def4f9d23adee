/*
 * Pairs a print task with a work order exam, storing only the two ids.
 */
namespace Kernel.Entities.Configuration
{
    public class PrintedStickerExam
    {
        public int id_print_task { get; set; }
        public int id_work_order_exam { get; set; }
    }
}
