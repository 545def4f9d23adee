/*
 * Pairs an id with a text value; nothing here checks either one.
 */
namespace Kernel.Domain.DTO.Configuration.Patients
{
    public class SearchPatientViewModel
    {
        //--> ENite_patient
        public int id_component { get; set; }
        public string component { get; set; }
    }
}
