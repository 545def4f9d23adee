/*
 * One pair of an exam and its destination branch inside the ExamBranchesMaquila create model.
 */
namespace Kernel.Domain.DTO.Configuration.ExamBranchesMaquila
{
    public class ExamBranches
    {
        public int id_exam { get; set; }
        public int id_branch_destination { get; set; }
    }
}
