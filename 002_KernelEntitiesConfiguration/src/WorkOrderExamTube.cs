namespace Kernel.Entities.Configuration
{
    public class WorkOrderExamTube
    {
        public int id_work_order_exam_tube { get; set; }
    }
}
