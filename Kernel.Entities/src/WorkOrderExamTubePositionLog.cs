using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Position of an aliquot tube among its exam's tubes, who placed it and when; the first entry
    /// is written when the tube is made.
    /// </summary>
    public class WorkOrderExamTubePositionLog
    {
        public int id_work_order_exam_tube_position_log { get; set; }
        public int id_work_order_exam_tube { get; set; }
        public int position { get; set; }
        public int id_user { get; set; }
        public DateTime created_at { get; set; }

        [ForeignKey("id_work_order_exam_tube")] public WorkOrderExamTube? WorkOrderExamTube { get; set; }
    }
}
