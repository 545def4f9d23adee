/*
 * Input for creating a quote for a branch. It holds an optional existing patient id, the contact's
 * name, surnames, email and phone, free observations, and the tests to quote.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class CreateViewModel
    {
        public int? id_patient { get; set; }
        public int id_branch { get; set; }
        public string name { get; set; }
        public string paternal_surname { get; set; }
        public string maternal_surname { get; set; }
        public string observations { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        /// <summary>
        /// This list is nullable, so a request may arrive with no tests; readers must check for
        /// null before iterating.
        /// </summary>
        public List<ListQuoterTest>? ListQuoterTests { get; set; }
    }
}
