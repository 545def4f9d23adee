/*
 * Carries id_component and component strings; SearchProfileExam and SearchProfileSupplies have the
 * same two members.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class SearchProfile
    {
        public string id_component { get; set; }
        public string component { get; set; }
    }
}
