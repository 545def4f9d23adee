/*
 * Payment of a decimal amount recorded by a user, whose row loads through the User navigation on
 * id_user.
 */
using Kernel.Entities.Security;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AgreementPayments
    {
        public int id_agreement_payment { get; set; }
        public decimal amount { get; set; }
        public int id_user { get; set; }

        [ForeignKey("id_user")] public User? User { get; set; }
    }
}
