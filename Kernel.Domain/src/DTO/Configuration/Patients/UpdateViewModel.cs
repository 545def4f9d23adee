/*
 * Patient update input, keyed by id_patient, with required surname, name, birthday, curp,
 * cp_patient and email_patient fields, plus many optional ids and contact details.
 */
using System;
using System.ComponentModel.DataAnnotations;

#nullable disable

namespace Kernel.Domain.DTO.Configuration.Patients
{
    /// <summary>
    /// Modelo paciente para actualizar
    /// </summary>
    public class UpdateViewModel
    {
        /// <summary>
        /// id_patient and id_gender are non-nullable ints, so Required always passes for them, even
        /// at 0.
        /// </summary>
        [Required]
        public int id_patient { get; set; }
        [Required]
        public int id_gender { get; set; }
        public int? id_state_patient { get; set; }
        public int? id_municipality_patient { get; set; }
        public int? id_social_gender_patient { get; set; }
        public int? id_blood_type { get; set; }
        public int? id_tax_regime { get; set; }
        public int? id_use_cfdi { get; set; }
        public string code { get; set; }
        [Required]
        public string paternal_surname { get; set; }
        public string maternal_surname { get; set; }
        [Required]
        public string name { get; set; }
        /// <summary>
        /// DataType.Date only hints that birthday is a date with no time part and does not validate
        /// it. age is a separate nullable field that nothing here derives from birthday.
        /// </summary>
        [Required, DataType(DataType.Date)]
        public DateTime birthday { get; set; }
        public int? age { get; set; }

        /// <summary>
        /// Required rejects a null, empty or whitespace-only string, here and on the other required
        /// strings.
        /// </summary>
        [Required]
        public string curp { get; set; }

        public string address_patient { get; set; }
        [Required]
        public string cp_patient { get; set; }
        public string colony_patient { get; set; }
        public string phone { get; set; }
        [Required]
        public string email_patient { get; set; }
        public string who_collects_exams { get; set; }
        public string membership { get; set; }

        public string rfc { get; set; }

        /// <summary>
        /// A non-nullable int, so it reads as 0 if unset.
        /// </summary>
        public int type_person { get; set; }

        public string new_social_gender { get; set; }
    }
}
