/*
 * Sets a list of exam ids for one pair of origin and destination branches.
 */
namespace Kernel.Domain.DTO.Configuration.ExamBranchesMaquila
{
    public class UpdateViewModel
    {
        public int id_branch_origin {get;set; }
        public int id_branch_destination { get; set; }
        public List<int> listExams { get; set; }
    }
}
