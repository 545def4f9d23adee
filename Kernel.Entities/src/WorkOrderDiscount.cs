/*
 * Records a discount amount and percentage on a work-order exam or profile. Optional links name
 * the common discount, special discount, agreement or agreement test range it came from.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderDiscount : ICreate, IUpdate, ISoftDelete
    {
        public int id_work_order_discount { get; set; }
        /// <summary>
        /// Every link id here is nullable, so a row can point at an exam, a profile or both, and at
        /// any mix of discount sources.
        /// </summary>
        public int? id_work_order_profile { get; set; }
        public int? id_work_order_exam { get; set; }
        public int? id_common_discount { get; set; }
        public int? id_special_discount { get; set; }
        public int? id_agreement { get; set; }
        public int? id_agreement_test_range { get; set; }
        public decimal amount { get; set; }
        /// <summary>
        /// percentage is a float, while amount is a decimal.
        /// </summary>
        public float percentage { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_work_order_exam")] public WorkOrderExam workOrderExam { get; set; }
        [ForeignKey("id_work_order_profile")] public WorkOrderProfile workOrderProfile { get; set; }
        /// <summary>
        /// Only the exam, profile, agreement and common-discount links have navigations. The
        /// special discount and the agreement test range are ids alone.
        /// </summary>
        [ForeignKey("id_agreement")] public Agreement Agreement { get; set; }
        [ForeignKey("id_common_discount")] public CommonDiscount CommonDiscount { get; set; }

    }
}
