/*
 * One specialty id together with its name.
 */
namespace Kernel.Domain.DTO.Configuration.Specialties
{
    public class SpecialtyViewModel
    {
        public int id_specialty {get; set;}
        public string name {get; set;}
    }
}
