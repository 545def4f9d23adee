/*
 * Records a sent_at time against one agreement, whose row loads through the Agreement navigation
 * on id_agreement.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AgreementNotification
    {
        public int id_agreement_notification { get; set; }
        public DateTime sent_at { get; set; }
        public int id_agreement { get; set; }

        [ForeignKey("id_agreement")] public Agreement? Agreement { get; set; }
    }
}
