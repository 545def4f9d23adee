/*
 * Tree leaf node for a branch: an id, label text, a leaf flag and an integer state.
 */
namespace Kernel.Domain.DTO.Configuration.CommercialLine
{
    public class BranchChildrenView
    {
        public int id { get; set; }
        public string text { get; set; }
        public bool isLeaf { get; set; }
        public int state { get; set; }
    }
}
