/*
 * An exam row with code, name and destination branch, plus the valid and exist flags.
 */
namespace Kernel.Domain.DTO.Configuration.ExamBranchesMaquila
{
    public class ListExamsBranches
    {
        public int id_exam { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public int id_branch_destination { get; set; }
        public bool valid { get; set; }
        public bool exist { get; set; }
    }
}
