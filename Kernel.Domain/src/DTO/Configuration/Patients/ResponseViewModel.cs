/*
 * Returns a patient's billing data, with the code and name beside each catalog id. id_tax_regime
 * is a non-nullable int, so a patient without a regime comes out as 0, while id_use_cfdi may be
 * null.
 */
namespace Kernel.Domain.DTO.Configuration.Patients
{
    public class ResponseViewModel
    {
        public int id_patient { get; set; }
        public int id_tax_regime { get; set; }
        public int? id_use_cfdi { get; set; }
        public string business_name { get; set; }
        public string full_name { get; set; }
        public int type_person { get; set; }
        public string postal_code { get; set; }
        public string name_tax_regime { get; set; }
        public string code_tax_regime { get; set; }
        public string rfc { get; set; }
        public string email { get; set; }
        public string code_use_cfdi { get; set; }
        public string name_use_cfdi { get; set; }
    }
}
