/*
 * Tree node for a commercial line, with an id, text and state, whose children are
 * ListBranchesViewModel branch nodes.
 */
using Kernel.Domain.DTO.Configuration.Branches;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.CommercialLine
{
    public class CommercialBranchViewModel
    {
        public int id { get; set; }
        public string text { get; set; }
        public int state { get; set; }
        public List<ListBranchesViewModel> children { get; set; }
    }
}
