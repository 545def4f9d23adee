/*
 * Charges one additional item to a work order with an amount.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderAdditional : ICreate, IUpdate, ISoftDelete
    {
        [Required] public int id_work_order_additional { get; set; }
        [Required] public int id_work_order { get; set; }
        [Required] public int id_additional { get; set; }
        /// <summary>
        /// Unlike the decimal amounts in payments and devolutions, this amount is a double, so it
        /// carries binary floating-point rounding.
        /// </summary>
        [Required] public double amount { get; set; }
        [Required] public DateTime created_at { get; set; }
        [Required] public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// Both links are required because their ids are non-nullable.
        /// </summary>
        [ForeignKey("id_work_order")] public WorkOrder WorkOrder { get; set; }
        [ForeignKey("id_additional")] public Additional Additional { get; set; }
    }
}
