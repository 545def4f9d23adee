using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// One aliquot tube made from a work-order exam's sample (TubeGenerateService), with the code
    /// printed on it.
    /// </summary>
    public class WorkOrderExamTube
    {
        public int id_work_order_exam_tube { get; set; }
        public int id_work_order_exam { get; set; }
        public int? id_template { get; set; }
        public int id_user { get; set; }
        public string? code { get; set; }
        public DateTime created_at { get; set; }

        [ForeignKey("id_work_order_exam")] public WorkOrderExam? WorkOrderExam { get; set; }
    }
}
