/*
 * Carries only the name of a new specialty.
 */
namespace Kernel.Domain.DTO.Configuration.Specialties
{
    public class CreateViewModel
    {
        public string name { get; set; }
    }
}
