/*
 * Places an exam in a branch area, with a display order and a boolean status flag.
 */
namespace Kernel.Entities.Configuration
{
    public class ExamBranchArea
    {
        public int id_branch_area { get; set; }
        public int id_exam { get; set; }
        public int display_order { get; set; }
        public bool status { get; set; }
    }
}
