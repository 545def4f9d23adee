/*
 * Catalog row with a name, a description and a boolean estatus, plus the created, updated and
 * deleted timestamps.
 */
namespace Kernel.Entities.Configuration.Micro
{
    public class CatNom : ICreate, IUpdate, ISoftDelete
    {
        public int id_mic_nom { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public bool estatus { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
