/*
 * Identifies what to release: a work order exam, its exam, and an optional analyte with its sub
 * id.
 */
namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class ReleaseExam
    {
        public int id_work_order_exam { get; set; }
        public int id_exam { get; set; }
        public int? id_analyte { get; set; }
        public string sub_id { get; set; }
    }
}
