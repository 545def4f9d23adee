/*
 * Sends a new name for the specialty given by id_specialty.
 */
namespace Kernel.Domain.DTO.Configuration.Specialties
{
    public class UpdateViewModel
    {
        public int id_specialty { get; set; }
        public string name { get; set; }
    }
}
