/*
 * Describes a patient: identity, contact, address and tax fields, plus seven optional lookups such
 * as blood type, gender, state and use_cfdi. Each lookup has a nullable int id and a navigation
 * property whose ForeignKey attribute names that id. Entity Framework fills each navigation from
 * its own id column.
 */
using Kernel.Entities.Configuration.CfdiCatalogs;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Patient
    {
        public int id_patient { get; set; }
        public string? address { get; set; }
        /// <summary>
        /// age is nullable and is stored separately from the non-nullable birthday. Nothing in this
        /// class derives one from the other or keeps them in step.
        /// </summary>
        public int? age { get; set; }
        public DateTime birthday { get; set; }
        public string? business_name { get; set; }
        public string? code { get; set; }
        public string? colony { get; set; }
        public string? cp { get; set; }
        public string? curp { get; set; }
        public string? email { get; set; }
        public int? id_blood_type { get; set; }
        public int? id_gender { get; set; }
        public int? id_municipality { get; set; }
        public int? id_social_gender_patient { get; set; }
        public int? id_state { get; set; }
        public int? id_tax_regime { get; set; }
        public int? id_use_cfdi { get; set; }
        public bool is_complete { get; set; }
        public string? maternal_surname { get; set; }
        public string? membership { get; set; }
        public string? name { get; set; }
        public string? paternal_surname { get; set; }
        public string? phone { get; set; }
        public string? rfc { get; set; }
        public string? scan_ine_name { get; set; }
        public int type_person { get; set; }
        public string? unique_uuid { get; set; }
        public string? who_collects_exams { get; set; }

        /// <summary>
        /// Each navigation below is optional because its key is a nullable int. For example, with
        /// id_gender = null, Gender stays null and no gender row is needed.
        /// </summary>
        [ForeignKey("id_blood_type")] public BloodType? BloodType { get; set; }
        [ForeignKey("id_gender")] public Gender? Gender { get; set; }
        [ForeignKey("id_municipality")] public Municipality? Municipality { get; set; }
        [ForeignKey("id_social_gender_patient")] public SocialGender? SocialGender { get; set; }
        [ForeignKey("id_state")] public State? State { get; set; }
        [ForeignKey("id_tax_regime")] public TaxRegime? TaxRegime { get; set; }
        [ForeignKey("id_use_cfdi")] public UseCfdi? UseCfdi { get; set; }
    }
}
