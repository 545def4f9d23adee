/*
 * Pairs a doctor id with a specialty id, with no navigations.
 */
namespace Kernel.Entities.Configuration
{
    public class DoctorSpecialty
    {
        public int id_doctor { get; set; }
        public int id_specialty { get; set; }
    }
}
