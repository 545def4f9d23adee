/*
 * Attaches an alert text to one Exam, with creation, update and deletion times. The text starts as
 * null despite its non-nullable type until it is set.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class ExamTextAlert : ICreate, IUpdate, ISoftDelete
{
    public int id_exam_text_alert { get; set; }
    public int id_exam { get; set; }
    public string text { get; set; } = null!;
    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }
    [ForeignKey("id_exam")]
    public Exam? Exam { get; set; }
}
