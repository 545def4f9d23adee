using Kernel.Entities.Security;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Quoter : ICreate
    {
        public int id_quoter { get; set; }
        public bool check_sample { get; set; }
        public string? code { get; set; }
        public DateTime? date_sample { get; set; }
        public string? email { get; set; }
        public int id_branch { get; set; }
        public int? id_company { get; set; }
        /// <summary>
        /// id_patient and id_company are nullable, so a quote can carry only the name and contact
        /// fields held here.
        /// </summary>
        public int? id_patient { get; set; }
        public int id_user { get; set; }
        /// <summary>
        /// is_micro is a nullable bool, so it has three states: true, false and unset.
        /// </summary>
        public bool? is_micro { get; set; }
        public string? maternal_surname { get; set; }
        public string? name { get; set; }
        public string? observations { get; set; }
        public string? paternal_surname { get; set; }
        public string? phone { get; set; }
        public string? roleUser { get; set; }
        public DateTime? used_at { get; set; }
        public DateTime created_at { get; set; }

        [ForeignKey("id_branch")] public Branch? Branch { get; set; }
        [ForeignKey("id_patient")] public Patient? Patient { get; set; }
        [ForeignKey("id_user")] public User? User { get; set; }
    }
}
