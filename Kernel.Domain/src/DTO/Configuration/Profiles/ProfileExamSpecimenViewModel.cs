/*
 * One exam with its specimen origin by id and name, and check_specimen and check_forwarded flags
 * that are false until set.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ProfileExamSpecimenViewModel
    {
        public int id_exam { get; set; }
        public string name_exam { get; set; }
        public int id_specimen_origin { get; set; }
        public string name_specimen_origin { get; set; }
        public bool check_specimen { get; set; }
        public bool check_forwarded { get; set; }
    }
}
