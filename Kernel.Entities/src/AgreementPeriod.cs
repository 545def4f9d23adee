/*
 * Date span of an agreement starting at from. The to and payment_at fields are nullable. Because
 * id_agreement is nullable, a period may have no agreement link.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AgreementPeriod
    {
        public int id_agreement_period { get; set; }
        public DateTime from { get; set; }
        public int? id_agreement { get; set; }
        public DateTime? payment_at { get; set; }
        public bool payment_required { get; set; }
        public DateTime? to { get; set; }

        [ForeignKey("id_agreement")] public Agreement? Agreement { get; set; }
    }
}
