/*
 * One payment on a work order: the pay method, an optional branch, the amount, fully_paid and
 * is_adjust flags, and the user who recorded it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderPayments: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_work_order_pay { get; set; }
        [Required]
        public int id_work_order { get; set; }
        [Required]
        public int id_pay_method { get; set; }
        public int? id_branch { get; set; }
        /// <summary>
        /// decimal(18,4) allows four digits after the point and fourteen before it, up to
        /// 99999999999999.9999.
        /// </summary>
        [Required][Column(TypeName = "decimal(18,4)")]
        public decimal amount { get; set; }
        public bool fully_paid { get; set; }
        public int id_user { get; set; }
        public bool? is_adjust { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// Both navigations are nullable types even though their ids are required, so they stay
        /// null until loaded.
        /// </summary>
        [ForeignKey("id_work_order")]
        public WorkOrder? WorkOrder { get; set; }
        [ForeignKey("id_pay_method")]
        public PayMethod? PayMethod { get; set; }
    }
}
