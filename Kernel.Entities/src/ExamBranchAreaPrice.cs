/*
 * Pairs an exam id with a branch area id only.
 */
namespace Kernel.Entities.Configuration
{
    public class ExamBranchAreaPrice
    {
        public int id_branch_area { get; set; }
        public int id_exam { get; set; }
    }
}
