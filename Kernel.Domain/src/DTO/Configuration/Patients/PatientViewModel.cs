/*
 * Represents a full patient record, with its ids and the display names of the related catalogs.
 * Unlike CreateViewModel, it also requires maternal_surname and curp. It names the email field
 * email rather than email_patient, so code mapping between the two classes must handle both names.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Patients
{
    public class PatientViewModel
    {

        //--> ENite_patient
        [Required]
        public int id_patient { get; set; }
        [Required]
        public int id_gender { get; set; }
        public int? id_state_patient { get; set; }
        public int? id_municipality_patient { get; set; }
        public int? id_blood_type { get; set; }
        public int? id_social_gender { get; set; }
        public int? id_tax_regime { get; set; }
        public int? id_use_cfdi { get; set; }
        public string code { get; set; }
        [Required]
        public string paternal_surname { get; set; }
        [Required]
        public string maternal_surname { get; set; }
        [Required]
        public string name { get; set; }
        public string birthday { get; set; }
        public int? age { get; set; }
        [Required]
        public string curp { get; set; }
        public string address_patient { get; set; }
        [Required]
        public string cp_patient { get; set; }
        public string colony_patient { get; set; }
        [Required]
        public string phone { get; set; }
        [Required]
        public string email { get; set; }
        public string who_collects_exams { get; set; }
        public string membership { get; set; }
        public string unique_uuid { get; set; }
        public string qr_unique_id { get; set; }
        /// <summary>
        /// type_person is an int here, while InvoiceHeaderViewModel stores type_person as a string.
        /// </summary>
        public int type_person { get; set; }

        public string rfc { get; set; }

        //--> Parametros No relacionales
        public string name_gender { get; set; }
        public string name_state_patient { get; set; }
        public string name_municipality_patient { get; set; }
        public string name_social_gender { get; set; }
        public string name_tax_regime { get; set; }
        public string name_use_cfdi { get; set; }
        public string name_blood_type { get; set; }
    }
}
