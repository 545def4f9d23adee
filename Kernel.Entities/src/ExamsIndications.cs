/*
 * Links one Exam to one ExamIndication. Both ids are marked Required, and the link has no separate
 * id column of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Kernel.Entities.Configuration;

public class ExamsIndications : ICreate, IUpdate, ISoftDelete
{
    [Required]
    public int id_exam { get; set; }
    [Required]
    public int id_exam_indication { get; set; }
    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_exam")]
    public Exam? Exam { get; set; }
    [ForeignKey("id_exam_indication")]
    public ExamIndication? ExamIndication { get; set; }

}
