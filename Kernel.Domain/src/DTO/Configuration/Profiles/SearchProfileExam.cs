/*
 * Has the same two string members as SearchProfile, in a separate type.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class SearchProfileExam
    {
        public string id_component { get; set; }
        public string component { get; set; }
    }
}
