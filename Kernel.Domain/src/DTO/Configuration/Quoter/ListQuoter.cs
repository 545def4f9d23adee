/*
 * Summary row for one quote: its id, code and observations, the user's name and two surnames, a
 * status flag, a use_admision text, and a nullable used_at timestamp.
 */
using System;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class ListQuoter
    {
        public int id_quoter { get; set; }
        public string observations { get; set; }
        public string code { get; set; }
        public string name_user { get; set; }
        public string APaterno { get; set; }
        public string AMaterno { get; set; }
        public bool status { get; set; }
        public string use_admision { get; set; }
        public DateTime? used_at { get; set; }
    }
}
