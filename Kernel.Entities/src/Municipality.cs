/*
 * Maps a municipality name to a state by id_state. No navigation is declared for id_state, so
 * reading the state needs a separate query or join.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration
{
    public class Municipality : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_municipality { get; set; }
        [Required]
        public int id_state { get; set; }
        [Required]
        public string name { get; set; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
    }
}
