/*
 * Same shape as AgreementNotification, but its time field is named send_at; it links to one
 * agreement through id_agreement.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AgreementNotificationExpired
    {
        public int id_agreement_notification { get; set; }
        public DateTime send_at { get; set; }
        public int id_agreement { get; set; }

        [ForeignKey("id_agreement")] public Agreement? Agreement { get; set; }
    }
}
