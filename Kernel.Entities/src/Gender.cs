/*
 * Maps a named gender row, with the created, updated and deleted time fields used by ICreate,
 * IUpdate and ISoftDelete.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration
{
    public class Gender : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_gender { get; set; }
        [Required]
        public string name { get; set; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
    }
}
