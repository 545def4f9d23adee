/*
 * Commercial line tree node like CommercialBranchViewModel, but with BranchChildrenView children;
 * both child types have the same fields.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.CommercialLine
{
    public class CommercialLineBranchView
    {
        public int id { get; set; }
        public string text { get; set; }
        public List<BranchChildrenView> children { get; set; }    
        public int state { get; set; }
    }
}
