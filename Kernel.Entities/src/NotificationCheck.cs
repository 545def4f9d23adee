/*
 * Links a check entry to a notification, storing only the two ids.
 */
namespace Kernel.Entities.Configuration
{
    public class NotificationCheck
    {
        public int id_notification_check { get; set; }
        public int id_notification { get; set; }
    }
}
