/*
 * Records one history entry for a work order exam result, found through id_work_order_exam_result.
 * It keeps resulted, status and observations with a created_at time.
 */
namespace Kernel.Entities.LaboratoryInformation
{
    public class WorkOrderExamResultHistory : ICreate
    {
        public int id_work_order_exam_result_history { get; set; }
        public int id_work_order_exam_result { get; set; }
        public string? observations { get; set; }
        public string? resulted { get; set; }
        public string? status { get; set; }
        public DateTime created_at { get; set; }
    }
}
