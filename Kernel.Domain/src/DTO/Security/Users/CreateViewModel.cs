/*
 * Fields for a new user, password included; id_dalvetix_users may be null, and personalized_rate
 * is false when the caller leaves it out.
 */
namespace Kernel.Domain.DTO.Security.Users
{
    public class CreateViewModel
    {
        public string username { get; set; }
        public string password { get; set; }
        public string name { get; set; }
        public string paternal_surname { get; set; }
        public string maternal_surname { get; set; }
        public string id_external { get; set; }
        public int? id_dalvetix_users { get; set; }
        public bool personalized_rate { get; set; }
    }
}
