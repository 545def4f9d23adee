/*
 * Links a cash flow to a work order using only its two navigations.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class CashFlowWorkOrders: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_cash_flow_work_order { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// The class declares no id_cash_flow or id_work_order property, so EF Core maps both keys
        /// as shadow properties.
        /// </summary>
        [ForeignKey("id_cash_flow")]
        public CashFlow CashFlow { get; set; }
        [ForeignKey("id_work_order")]
        public WorkOrder WorkOrderI { get; set; }
    }
}
