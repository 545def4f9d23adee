using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Security
{
    /// <summary>
    /// Links one role to one view, with its own deleted_at apart from Role.
    /// </summary>
    public class RoleView : ISoftDelete
    {
        public int id_role { get; set; }
        public int id_view { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_view")] public View? view { get; set; }
    }
}
