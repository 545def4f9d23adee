/*
 * For one origin branch, assigns each listed exam to a destination branch.
 */
namespace Kernel.Domain.DTO.Configuration.ExamBranchesMaquila
{
    public class CreateViewModel
    {
        public int id_branch_origin { get; set; }
        public List<ExamBranches> ListExamBranches { get; set; }

    }
}
