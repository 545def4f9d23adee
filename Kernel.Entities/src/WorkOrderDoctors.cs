/*
 * Join row assigning a doctor to a work order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderDoctors : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_work_order_doctor { get; set; }
        [Required]
        public int id_work_order { get; set; }
        [Required]
        public int id_doctor { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// Each navigation is read through the non-nullable id its [ForeignKey] names, so both
        /// links are required.
        /// </summary>
        [ForeignKey("id_doctor")] public Doctor Doctor{ get; set; }
        [ForeignKey("id_work_order")] public WorkOrder WorkOrder { get; set; }

    }
}
