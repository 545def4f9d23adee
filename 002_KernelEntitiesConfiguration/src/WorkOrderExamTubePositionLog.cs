namespace Kernel.Entities.Configuration
{
    public class WorkOrderExamTubePositionLog
    {
        public int id_work_order_exam_tube_position_log { get; set; }
    }
}
