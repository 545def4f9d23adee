/*
 * A user id with the list of role ids that go with it.
 */
namespace Kernel.Domain.DTO.Security.Users
{
    public class AssingRolesUserViewModel
    {
        public int id_user { get; set; }
        public List<int> ids_roles { get; set; }
    }
}
