/*
 * Maps a notification message and alert title, with its checks reachable through the virtual
 * NotificationChecks collection.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration
{
    public class Notification : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_notification { get; set; }
        [Required]
        public string message { get; set; }
        [Required]
        public string title_alert { get; set; }
        /// <summary>
        /// Required on created_at and updated_at does not change nullability, because DateTime
        /// cannot be null.
        /// </summary>
        [Required]
        public DateTime created_at { set; get; }
        [Required]
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
        virtual public IList<NotificationCheck>? NotificationChecks { get; set; }
    }
}
