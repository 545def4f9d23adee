/*
 * Quote listing row with every field of ListQuoterViewModel plus is_micro and company. The quoted
 * exams and profiles with their prices come in two nullable lists.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Profiles;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class ListQuoterMicViewModel
    {
        public int id_quoter { get; set; }
        public int id_user { get; set; }
        /// <summary>
        /// The name is spelled with an accented í. Serializers and mappers match it only under that
        /// exact name, not id_patient.
        /// </summary>
        public int? íd_patient { get; set; }
        public int id_branch { get; set; }
        public string code { get; set; }
        public string? name { get; set; }
        public string? paternal_surname { get; set; }
        public string? maternal_surname { get; set; }
        public string? name_user { get; set; }
        public string? branch { get; set; }
        public string? observations { get; set; }
        public string date { get; set; }
        public string use_admision { get; set; }
        public bool status { get; set; }
        public string nameUser { get; set; }
        /// <summary>
        /// is_micro is nullable, so it has three states: true, false, or not given.
        /// </summary>
        public bool? is_micro { get; set; }
        public string company { get; set; }
        public List<ExamWhitPrice>? ListExamPrices { get; set; }
        public List<FindProfileViewModel>? ListProfilePrices { get; set; }
    }
}
