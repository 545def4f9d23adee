/*
 * Shapes one patient returned by a lookup. It flattens the patient's own data together with the
 * codes and names of the tax regime, invoice use, social gender, blood type, state and
 * municipality, each next to its id. No member carries a validation or schema attribute, so this
 * is a plain read model.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.Patients
{
    public class FindPatientViewModel
    {
        public int id_patient { get; set; }
        public int? id_tax_regime { get; set; }
        public int? id_use_cfdi { get; set; }
        public string name_patient { get; set; }
        public string business_name { get; set; }
        public string rfc { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string birthday { get; set; }
        public int? age { get; set; }
        public string gender { get; set; }
        public string curp { get; set; }
        public string name { get; set; }
        public string paternal_surname { get; set; }
        public string maternal_surname { get; set; }
        public string code { get; set; }
        /// <summary>
        /// is_complete is a plain flag with no logic here; whatever fills this model decides its
        /// value.
        /// </summary>
        public bool is_complete { get; set; }
        public string membership { get; set; }
        public string unique_uuid { get; set; }
        public int? id_social_gender_patient { get; set; }
        public int type_person { get; set; }
        public string code_tax_regime { get; set; }
        public string tax_regime { get; set; }
        public string cp { get; set; }
        public string name_social_gender { get; set; }
        /// <summary>
        /// Holds raw bytes. JSON serializers write a byte array as a base64 string, so a client
        /// receives text, not an array of numbers.
        /// </summary>
        public byte[] scan_ine_name { get; set; }
        public string code_use_cfdi { get; set; }
        public string name_use_cfdi { get; set; }
        public bool scan_ine_check { get; set; }
        public int? id_blood_type { get; set; }
        public string name_blood_type { get; set; }
        public string colony { get; set; }
        public string address { get; set; }
        public int? id_state_patient { get; set; }
        public int? id_municipality_patient { get; set; }
        public string name_state_patient { get; set; }
        public string name_municipality_patient { get; set; }
    }
}
