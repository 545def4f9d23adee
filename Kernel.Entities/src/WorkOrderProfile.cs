/*
 * A profile requested on a work order, with an optional price row, an urgency flag with its own
 * price_urgent, and cancel, invoiced and tax flags. Exams of the profile point back to it through
 * WorkOrderExam.id_work_order_profile, and discounts can target it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderProfile : ICreate, IUpdate, ISoftDelete
    {
        [Required] public int id_work_order_profile { get; set; }
        [Required] public int id_work_order { get; set; }
        [Required] public int id_profile { get; set; }
        /// <summary>
        /// Nullable, so the ProfilePrice navigation can be null.
        /// </summary>
        public int? id_profile_price { get; set; }
        public bool is_urgent { get; set; }
        public string? comment { get; set; }
        public bool is_canceled { get; set; }
        public decimal price_urgent { get; set; }
        public bool is_invoiced { get; set; }
        public bool enable_tax { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_work_order")] public WorkOrder workOrder { get; set; }
        [ForeignKey("id_profile")] public Profile profile { get; set; }
        [ForeignKey("id_profile_price")] public ProfilePrices ProfilePrice { get; set; }
    }
}
