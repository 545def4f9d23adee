using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Security
{
    public class Log : ICreate, IUpdate, ISoftDelete
    {
        public int id_log { get; set; }
        /// <summary>
        /// Nullable, so a log row can exist without a user; the User navigation is then null.
        /// </summary>
        public int? id_user { get; set; }
        public string? method { get; set; }
        public string? payload { get; set; }
        public int status_code { get; set; }
        public string? url { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_user")] public User? User { get; set; }
    }
}
