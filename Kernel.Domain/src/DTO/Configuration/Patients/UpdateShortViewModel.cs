/*
 * Carries a partial patient update sent together with a file. setFileINE is an IFormFile, which
 * ASP.NET Core binds from a multipart form upload. No field carries Required, so every value is
 * optional at validation time.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Patients
{
    public class UpdateShortViewModel
    {
        //--> ENite_patient
        public int id_patient { get; set; }
        public int id_gender { get; set; }
        public int? id_social_gender_patient { get; set; }
        public string paternal_surname { get; set; }
        public string maternal_surname { get; set; }
        public string name { get; set; }
        public string cp { get; set; }
        /// <summary>
        /// id_blood_type, id_state_patient and id_municipality_patient are non-nullable here. An
        /// omitted value therefore binds as 0, not as null as it would in CreateViewModel.
        /// </summary>
        public int id_blood_type { get; set; }
        public string colony { get; set; }
        public string address { get; set; }
        public int id_state_patient { get; set; }
        public int id_municipality_patient { get; set; }
        public string membership { get; set; }
        public string cardnumber { get; set; }
        [DataType(DataType.Date)]
        public DateTime birthday { get; set; }
        public int? age { get; set; }
        public string curp { get; set; }

        //--> ENite_persons
        public string phone { get; set; }
        public string email_patient { get; set; }

        public string new_social_gender { get; set; }
        public bool scan_ine_check { get; set; }
        public IFormFile setFileINE { get; set; }
    }
}
