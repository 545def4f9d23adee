/*
 * Pairs an integer id_component with its text component.
 */
namespace Kernel.Domain.DTO.Configuration.Doctors
{
    public class SearchDoctorViewModel
    {
        public int id_component { get; set; }
        public string component { get; set; }
    }
}
