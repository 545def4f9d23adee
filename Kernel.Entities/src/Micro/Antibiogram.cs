/*
 * Catalog row for an antibiogram: its name, an is_cim flag, and created, updated and deleted
 * timestamps.
 */
namespace Kernel.Entities.Configuration.Micro
{
    public class Antibiogram : ICreate, IUpdate, ISoftDelete
    {
        public int id_mic_antibiogram { get; set; }
        public string antibiogram { get; set; }
        public bool is_cim { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
