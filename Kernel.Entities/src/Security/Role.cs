using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Security
{
    public class Role : ISoftDelete
    {
        public int id_role { get; set; }
        public string? name { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// ForeignKey here names the key on RoleView, so RoleView.id_role must match.
        /// </summary>
        [ForeignKey("id_role")] public ICollection<RoleView>? roleViews { get; set; }
    }
}
