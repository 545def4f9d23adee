/*
 * Stores a production cost for one Exam, starting on a required date; the end date is nullable, so
 * a row can have a start but no end.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class ExamProductionCost : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_exam_production_cost {get; set;}
    [Required]    
    public int id_exam {get; set;}
    /// <summary>
    /// decimal(18,4) keeps 18 digits, 4 of them after the point, so 14 remain before it; a cost
    /// such as 1234.56789 cannot keep its fifth decimal.
    /// </summary>
    [Required]    
    [Column(TypeName="decimal(18,4)")]
    public decimal cost {get; set;}
    [Required]    
    public DateTime from {get; set;}
    public DateTime? to {get; set;}

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_exam")]
    public Exam? Exam { get; set; }

}
