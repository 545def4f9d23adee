/*
 * Stores an amount and a capture_amount for one cash flow and one pay method.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class CashFlowPayments: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_cash_flow_payments { get; set; }
        public int id_cash_flow { get; set; }
        public int id_pay_method { get; set; }
        /// <summary>
        /// decimal keeps base-ten amounts exact, so 0.10 plus 0.20 gives exactly 0.30.
        /// </summary>
        [Required]
        public decimal amount { get; set; }
        public decimal capture_amount { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_cash_flow")]
        public CashFlow CashFlow { get; set; }
        [ForeignKey("id_pay_method")]
        public PayMethod? PayMethod { get; set; }
    }
}
