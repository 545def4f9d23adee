/*
 * Records one monetary movement against an agreement and one of its periods. It can be tied to a
 * work order, a profile, an exam, a discount or a return reason through nullable ids.
 * is_period_transaction flags period-level entries, and created_at is a real DateTime.
 */
using System;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class AgreementTransactionViewModel
    {
        public int id_agreement_transaction { get; set; }
        public int id_agreement { get; set; }
        public int id_agreement_period { get; set; }
        public int? id_work_order { get; set; }
        public int? id_work_order_profiles { get; set; }
        public int? id_work_order_exam { get; set; }
        public int? id_work_order_discount { get; set; }
        public int? id_return_reason { get; set; }
        public bool is_period_transaction { get; set; }
        public decimal amount { get; set; }
        public DateTime created_at { get; set; }
    }
}
