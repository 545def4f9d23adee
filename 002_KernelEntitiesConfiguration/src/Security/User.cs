namespace Kernel.Entities.Security
{
    public class User
    {
        public int id_user { get; set; }
        public int? id_dalvetix_users { get; set; }
        public string? id_external { get; set; }
        public string? maternal_surname { get; set; }
        public string? name { get; set; }
        public string? paternal_surname { get; set; }
        public bool personalized_rate { get; set; }
        public string? username { get; set; }
    }
}
