/*
 * Has the same two strings as SearchProfile, id_component and component, in its own type.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class SearchProfileSupplies
    {
        public string id_component { get; set; }
        public string component { get; set; }
    }
}
