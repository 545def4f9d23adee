/*
 * Log entry for one exam on a work order: a status, a user, a comment and logs text, with links
 * back to the order, the exam and the status.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderExamLogs : ICreate, IUpdate, ISoftDelete
    {

        public int id_work_order_exam_log { get; set; }
        public int id_work_order { get; set; }
        public int id_work_order_exam { get; set; }
        /// <summary>
        /// Status and user are nullable, so an entry can be stored without either. The work order
        /// and exam ids are required.
        /// </summary>
        public int? id_estatus { get; set; }
        /// <summary>
        /// Has no navigation; only the id is stored.
        /// </summary>
        public int? id_user { get; set; }
        public string? comment { get; set; }
        public string? logs { get; set; }

        [ForeignKey("id_estatus")] public Status? status { get; set; }
        [ForeignKey("id_work_order")] public WorkOrder workOrder { get; set; }
        [ForeignKey("id_work_order_exam")] public WorkOrderExam workOrderExam { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

    }
}
