/*
 * Amount booked against an agreement and one of its periods, typed by
 * id_type_agreement_transaction.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AgreementTransaction : ICreate
    {
        public int id_agreement_transaction { get; set; }
        public decimal amount { get; set; }
        public int id_agreement { get; set; }
        public int id_agreement_period { get; set; }
        public int? id_return_reason { get; set; }
        public int id_type_agreement_transaction { get; set; }
        /// <summary>
        /// The work order, discount, exam and profile ids are all nullable, so a transaction can
        /// point at any subset of them, including none. No navigation is declared for these ids.
        /// </summary>
        public int? id_work_order { get; set; }
        public int? id_work_order_discount { get; set; }
        public int? id_work_order_exam { get; set; }
        public int? id_work_order_profiles { get; set; }
        public bool is_period_transaction { get; set; }
        public DateTime created_at { get; set; }

        [ForeignKey("id_agreement")] public Agreement? Agreement { get; set; }
        [ForeignKey("id_agreement_period")] public AgreementPeriod? AgreementPeriod { get; set; }
        [ForeignKey("id_type_agreement_transaction")] public TypeAgreementTransaction? TypeAgreementTransactions { get; set; }
    }
}
