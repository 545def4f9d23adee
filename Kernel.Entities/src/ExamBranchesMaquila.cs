/*
 * Routes one Exam from an origin branch to a destination branch. Both navigations target Branch,
 * so each ForeignKey attribute ties one navigation to its own id.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class ExamBranchesMaquila : ICreate, IUpdate, ISoftDelete
{
    public int id_exams_branches_maquila {get; set;}
    public int id_branch_origin {get; set;}
    public int id_exam {get; set;}
    /// <summary>
    /// Nothing in this class stops origin and destination from being the same branch.
    /// </summary>
    public int id_branch_destination {get; set;}
    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }
    
    [ForeignKey("id_branch_origin")]
    public  Branch? BranchOrigin { get; set; }
    [ForeignKey("id_exam")]
    public Exam? Exam { get; set; }
    [ForeignKey("id_branch_destination")]
    public Branch? BranchDestination { get; set; }
}
