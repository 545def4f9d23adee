/*
 * Describes an amount returned to an agreement period for a company. It records the user and the
 * reason, and can be tied to a work order, an exam or a profile.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ReturnAgreementTransaction
    {
        public int id_agreement { get; set; }
        public int id_agreement_period { get; set; }
        public int id_company { get; set; }
        public int? id_work_order { get; set; }
        public int? id_work_order_exam { get; set; }
        public int? id_work_order_profile { get; set; }
        public int id_user { get; set; }
        public int id_return_reason { get; set; }
        [Column(TypeName = "18,2")]
        public decimal amount { get; set; }
    }
}
