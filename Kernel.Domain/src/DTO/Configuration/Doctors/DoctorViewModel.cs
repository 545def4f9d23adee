/*
 * Returns a doctor with specialty id and name, license and contact data. isCommercialPartner is
 * nullable, so it can hold no value.
 */
namespace Kernel.Domain.DTO.Configuration.Doctors
{
    public class DoctorViewModel
    {
        public int id_doctor { get; set; }
        public int id_specialty { get; set; }
        public string name { get; set; }
        public string name_specialty { get; set; }
        public string professional_license { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public string email { get; set; }
        public bool? isCommercialPartner { get; set; }
    }
}
