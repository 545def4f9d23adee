/*
 * Records a devolution on a work order. It holds the amount, discount and IVA, the pay method, the
 * return reason and the branch, and can optionally name an exam, a profile, an authorizing user
 * and a work-order status. It keeps ids only, with no navigations.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderDevolutions: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_work_order_devolution { get; set; }
        [Required]
        public int id_work_order { get; set; }
        /// <summary>
        /// Both ids are nullable, so a row can name an exam, a profile, or neither.
        /// </summary>
        public int? id_work_order_exam { get; set; }
        public int? id_work_order_profile { get; set; }
        [Required]
        public int id_return_reason { get; set; }
        [Required]
        public int id_pay_method { get; set; }
        [Required]
        public decimal amount { get; set; }
        public decimal discount_amount { get; set; }
        /// <summary>
        /// iva and percentage_return are doubles, while the money amounts are decimals.
        /// </summary>
        public double iva { get; set; }
        public int id_branch { get; set; }
        public int? id_user_autorized { get; set; }
        public int? id_status_work_order { get; set; }
        public double? percentage_return { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

    }
}
