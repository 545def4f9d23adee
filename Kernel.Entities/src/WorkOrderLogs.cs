/*
 * Log row recording a status and user on a work order, with the branch kept as a string rather
 * than an id.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderLogs : ICreate, IUpdate, ISoftDelete
    {

        public int id_wo_logs { get; set; }
        public int id_work_order { get; set; }
        public int? id_estatus { get; set; }
        public int? id_user { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// Only the work order has a navigation; status and user are ids alone.
        /// </summary>
        [ForeignKey("id_work_order")] public WorkOrder WorkOrder { get; set; }
        public string? branch { get; set; }
    }
}
