/*
 * Records a cash flow entry made by one user at one branch, with a required code, comments, an
 * optional authorizing user and optional first and last work orders. CashFlowPayments and
 * CashFlowWorkOrders rows point back to it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Kernel.Entities.Security;

namespace Kernel.Entities.Configuration
{
    public class CashFlow: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_cash_flow { get; set; }
        [Required]
        public int id_user { get; set; }
        public int? id_work_order_first { get; set; }
        public int? id_work_order_last { get; set; }
        public int? id_authorization_user { get; set; }
        public int id_branch { get; set; }
        [Required]
        public string code_cash_flow { get; set; }
        public string comments { get; set; }
        public bool? is_global { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_user")]
        public User User { get; set; }
        /// <summary>
        /// User and UserAuthorization both target User, so each attribute names its own column.
        /// id_authorization_user is nullable, which makes this relationship optional.
        /// </summary>
        [ForeignKey("id_authorization_user")]
        public User UserAuthorization { get; set; }
        [ForeignKey("id_work_order_first")]
        public WorkOrder? WorkOrderF { get; set; }
        [ForeignKey("id_work_order_last")]
        public WorkOrder? WorkOrderL { get; set; }
        [ForeignKey("id_branch")]
        public Branch Branch { get; set; }
    }
}
