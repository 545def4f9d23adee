
/*
 * Maps a named income type with an is_urgent flag. It uses no data-annotation attributes, so its
 * column rules come from conventions or model configuration.
 */
namespace Kernel.Entities.Configuration
{
    public class IncomeType : ICreate, IUpdate, ISoftDelete
    {
        public int id_income_type { get; set; }
        public string name { get; set; }
        public bool is_urgent { get; set; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
    }
}
