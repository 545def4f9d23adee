/*
 * A quote with its owning user, an optional patient id, the contact's name, surnames and email,
 * the observations, and its test lines.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class QuoterViewModel
    {
        public int id_quoter { get; set; }
        public int id_user { get; set; }
        public int? id_patient { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string paternal_surname { get; set; }
        public string maternal_surname { get; set; }
        public string observations { get; set; }
        public string name_user { get; set; }
        public string email { get; set; }
        /// <summary>
        /// The list has no initializer, so it is null unless it is filled.
        /// </summary>
        public List<ListQuoterTestViewModel> ListQuoterTestViewModel { get; set; }
    }
}
