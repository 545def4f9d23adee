/*
 * Branch tree node with an id, text, a leaf flag and a state, matching BranchChildrenView's
 * fields.
 */
namespace Kernel.Domain.DTO.Configuration.CommercialLine
{
    public class ListBranchesViewModel
    {
        public int id { get; set; }
        public string text { get; set; }
        public bool isLeaf { get; set; }
        public int state { get; set; }
    }
}
