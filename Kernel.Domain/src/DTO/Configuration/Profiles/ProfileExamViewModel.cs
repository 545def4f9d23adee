/*
 * Links one exam to a profile through id_profile_exam, with a name and an is_referenced flag.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ProfileExamViewModel
    {
         public int id_profile_exam { get; set; }
         public int id_exam { get; set; }
         public string name { get; set; }
         public bool is_referenced { get; set; }
    }
}
