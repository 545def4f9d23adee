/*
 * Holds optional search criteria for patients; every field is an unvalidated string that may be
 * null.
 */
namespace Kernel.Domain.DTO.Configuration.Patients
{
    public class FilterPatientViewModel
    {
        public string curp { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
    }
}
