/*
 * Describes a method for one Exam: its name and code, a firstOption flag, an active flag, optional
 * links to an app code method, a method and a price, and the machine models linked to it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class ExamMethod : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_exam_method {get; set;}
    [Required]    
    public int id_exam {get; set;}
    [Required]    
    public string name {get; set;} = null!;
    [Required]
    public string code {get; set;} = null!;
    /// <summary>
    /// Nothing here makes firstOption unique among the methods of one exam.
    /// </summary>
    [Required]    
    public bool firstOption {get; set;}
    /// <summary>
    /// Nullable like id_method: a method made by hand has no app code method.
    /// </summary>
    public int? id_app_code_method {get; set;}
    /// <summary>
    /// id_method has no navigation here, unlike id_app_code_method.
    /// </summary>
    public int? id_method {get; set;}
    public bool is_active {get; set;}

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_exam")]
    public Exam? Exam { get; set; }
    [ForeignKey("id_app_code_method")]
    public AppCodeMethod? AppCodeMethod { get; set; }
    /// <summary>
    /// ExamMethodMachineModels starts as null despite its non-nullable type until it is loaded or
    /// assigned.
    /// </summary>
    public IList<ExamMethodMachineModel> ExamMethodMachineModels { get; set; } = null!;

    /// <summary>
    /// id_price is a bare nullable id with no navigation.
    /// </summary>
    public int? id_price { get; set; }
}
