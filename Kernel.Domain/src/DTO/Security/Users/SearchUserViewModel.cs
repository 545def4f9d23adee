/*
 * Short user row for searches, with the full name in one string.
 */
namespace Kernel.Domain.DTO.Security.Users
{
    public class SearchUserViewModel
    {
        public int id_user { get; set; }
        public string username { get; set; }
        public string full_name { get; set; }
    }
}
