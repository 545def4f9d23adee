/*
 * Quote listing row. It joins the quote's code, date, status, observations and admission use with
 * the patient's names, branch, the creating user, and the priced exams and profiles.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Profiles;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class ListQuoterViewModel
    {
        public int id_quoter { get; set; }
        public int id_user { get; set; }
        /// <summary>
        /// The name is spelled with an accented í, so it binds only under that exact spelling, not
        /// as id_patient.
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
        /// <summary>
        /// date is a string, so its format is fixed wherever the row is filled, not by this type.
        /// </summary>
        public string date { get; set; }
        public string use_admision { get; set; }
        public bool status { get; set; }
        public string nameUser { get; set; }
        public List<ExamWhitPrice>? ListExamPrices { get; set; }
        public List<FindProfileViewModel>? ListProfilePrices { get; set; }
    }
}
