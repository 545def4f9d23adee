using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Security
{
    public class View
    {
        public int id_view { get; set; }
        public string? code { get; set; }
        public int id_group_view { get; set; }
        public string? name { get; set; }

        /// <summary>
        /// Navigation to the owning group, keyed by id_group_view above.
        /// </summary>
        [ForeignKey("id_group_view")] public GroupView? GroupView { get; set; }
    }
}
