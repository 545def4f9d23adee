/*
 * Carries the fields a client sends to register a new patient. Model validation rejects a request
 * whose paternal surname, name, birthday, postal code, phone or email is null, empty or
 * whitespace. State, municipality, blood type, tax regime and the other lookup ids are nullable
 * ints, so each one may be left out.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Patients
{
    public class CreateViewModel
    {
        /// <summary>
        /// id_gender is a non-nullable int, so Required can never fail on it: an omitted value
        /// binds as 0 and still passes.
        /// </summary>
        [Required]
        public int id_gender { get; set; }
        public int? id_state_patient { get; set; }
        public int? id_municipality_patient { get; set; }
        public int? id_social_gender_patient { get; set; }
        public int? id_blood_type { get; set; }
        public int? id_tax_regime { get; set; }
        public int? id_use_cfdi { get; set; }
        public int type_person { get; set; }
        public string code { get; set; }
        [Required]
        public string paternal_surname { get; set; }
        public string maternal_surname { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string birthday { get; set; }
        public int? age { get; set; }
        public string rfc { get; set; }
        public string curp { get; set; }
        public string address_patient { get; set; }
        [Required]
        public string cp_patient { get; set; }
        public string colony_patient { get; set; }
        [Required]
        public string phone { get; set; }
        [Required]
        public string email_patient { get; set; }
        public string who_collects_exams { get; set; }
        public string membership { get; set; }
        public string cardnumber { get; set; }
        public string new_social_gender { get; set; }
        /// <summary>
        /// setFileINE is a string here, while UpdateShortViewModel uses the same name for an
        /// uploaded file.
        /// </summary>
        public string setFileINE { get; set; }
        public bool scan_ine_check { get; set; }
    }
}
