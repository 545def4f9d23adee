/*
 * Records one history entry for an analyte of a work order exam, found through
 * id_work_order_exam_analyte. It keeps result, status, status_result, observations and emmit with
 * a created_at time.
 */
namespace Kernel.Entities.LaboratoryInformation
{
    public class WorkOrderExamAnalyteHistory : ICreate
    {
        public int id_work_order_exam_analyte_history { get; set; }
        public string? emmit { get; set; }
        public int id_work_order_exam_analyte { get; set; }
        public string? observations { get; set; }
        public string? result { get; set; }
        public string? status { get; set; }
        public string? status_result { get; set; }
        public DateTime created_at { get; set; }
    }
}
