/*
 * Catalog row holding only a culture name and the created, updated and deleted timestamps.
 */
namespace Kernel.Entities.Configuration.Micro
{
    public class Culture : ICreate, IUpdate, ISoftDelete
    {
        public int id_mic_culture { get; set; }
        public string culture { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
