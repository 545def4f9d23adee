/*
 * A test profile with code, name, abbreviation and flags marking it critical or a curve. It also
 * holds the ProfileExam rows whose Profile navigation uses id_profile.
 */
namespace Kernel.Entities.Configuration
{
    public class Profile
    {
        public int id_profile { get; set; }
        public string? abbreviation { get; set; }
        public string? code { get; set; }
        public bool is_critic { get; set; }
        public bool is_curve { get; set; }
        public string? name { get; set; }
        public string? profile_name { get; set; }

        public ICollection<ProfileExam>? ProfileExams { get; set; }
    }
}
