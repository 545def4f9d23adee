
/*
 * Maps a method catalog row with a name and a code, using no data-annotation attributes.
 */
namespace Kernel.Entities.Configuration
{
    public class Method : ICreate, IUpdate, ISoftDelete
    {
        public int id_method { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
    }
}
