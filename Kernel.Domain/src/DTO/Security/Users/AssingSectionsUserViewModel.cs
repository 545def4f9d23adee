/*
 * A user id with the list of section ids that go with it.
 */
namespace Kernel.Domain.DTO.Security.Users
{
    public class AssingSectionsUserViewModel
    {
        public int id_user { get; set; }
        public List<int> ids_sections { get; set; }
    }
}
