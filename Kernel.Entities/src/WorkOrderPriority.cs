/*
 * Catalog row naming a work-order priority with an integer priority value. WorkOrder links to it
 * through a nullable id.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderPriority : ICreate, IUpdate, ISoftDelete
    {
        [Required] public int id_work_order_priority { get; set; }
        [Required] public string name { get; set; }
        [Required] public int priority { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
