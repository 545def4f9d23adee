/*
 * Quote totals, both created and used, with the list of quote summary rows.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class QuoterInformation
    {
        public int total_Quoter { get; set; }
        public int tota_Quoter_used { get; set; }
        public List<ListQuoter> listQuoters { get; set; }
    }
}
