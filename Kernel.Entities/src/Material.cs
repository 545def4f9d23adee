/*
 * Maps a material with a Required name, an optional description and abbreviation, and the
 * habilitado flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration
{
    public class Material : ICreate, IUpdate, ISoftDelete
    {
        public int id_material { get; set; }
        [Required]
        public string name { get; set; }
        public string? description { get; set; }
        public string? abbreviation { get; set; }
        /// <summary>
        /// Required never fails on a bool, since it only rejects null and a bool cannot be null.
        /// </summary>
        [Required]
        public bool habilitado { get; set; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
    }
}
