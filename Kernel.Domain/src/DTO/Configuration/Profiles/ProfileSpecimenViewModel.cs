/*
 * One specimen origin given by id and name.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ProfileSpecimenViewModel
    {
        public int id_specimen_origin { get; set; }
        public string name_specimen { get; set; }
    }
}
