/*
 * Catalog row naming an antibiotic. Its group id is nullable, so an antibiotic can be stored with
 * no group set.
 */
namespace Kernel.Entities.Configuration.Micro
{
    public class Antibiotic : ICreate, IUpdate, ISoftDelete
    {
        public int id_mic_antibiotic { get; set; }
        public string antibiotic { get; set; }
        public int? id_mic_antibiotic_group { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
