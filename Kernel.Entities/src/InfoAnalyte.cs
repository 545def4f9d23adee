
/*
 * Maps an analyte info row with a name, a code, an optional app_code and the flags is_interfaced
 * and is_analyte. app_code is the only nullable text.
 */
namespace Kernel.Entities.Configuration
{
    public class InfoAnalyte: ICreate, IUpdate, ISoftDelete
    {
		public int id_info_analyte { get; set; }
		public string name { get; set; }
		public string code { get; set; }
		public string? app_code { get; set; }
		public bool is_interfaced { get; set; }
		public bool is_analyte { get; set; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
    }
}
