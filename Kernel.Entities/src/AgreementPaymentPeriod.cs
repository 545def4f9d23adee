/*
 * Row linking one agreement payment to one agreement period, with an amount and a creation time.
 * Both ids are non-nullable ints, so both links are required.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AgreementPaymentPeriod : ICreate
    {
        public int id_agreement_payment { get; set; }
        public int id_agreement_period { get; set; }
        public decimal amount { get; set; }
        public DateTime created_at { get; set; }

        [ForeignKey("id_agreement_payment")] public AgreementPayments? AgreementPayments { get; set; }
        [ForeignKey("id_agreement_period")] public AgreementPeriod? AgreementPeriod { get; set; }
    }
}
