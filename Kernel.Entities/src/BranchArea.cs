/*
 * Area of one branch, identified by id, with a boolean status.
 */
namespace Kernel.Entities.Configuration
{
    public class BranchArea
    {
        public int id_branch_area { get; set; }
        public int id_branch { get; set; }
        public bool status { get; set; }
    }
}
