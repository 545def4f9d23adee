/*
 * Carries new tax data for the patient given by id_patient. There are no validation attributes, so
 * 0 ids and null strings pass.
 */
namespace Kernel.Domain.DTO.Configuration.Patients
{
    public class UpdateTaxDataModel
    {
        public int id_patient { get; set; }
        public int id_tax_regime { get; set; }
        public string business_name { get; set; }
        public int type_person { get; set; }
        public string rfc { get; set; }
        public string cp { get; set; }
        public string email { get; set; }
    }
}
