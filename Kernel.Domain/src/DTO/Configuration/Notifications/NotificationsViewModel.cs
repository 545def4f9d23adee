/*
 * Notifications as four separate lists of ids, messages, alert titles and times. Nothing ties
 * their entries together or checks that their lengths match.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Notifications
{
    public class NotificationsViewModel
    {
        [Required]
        public List<int> Id { get; set; }
        [Required]
        public List<string> Message { get; set; }
        [Required]
        public List<string> TitleAlert { get; set; }
        [Required]
        public List<string> Time { get; set; }

    }
}
