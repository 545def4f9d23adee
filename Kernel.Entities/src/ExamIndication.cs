/*
 * Holds one indication text. ExamsIndications links it to exams.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class ExamIndication : ICreate, IUpdate, ISoftDelete
{
    public int id_exam_indication { get; set; }
    /// <summary>
    /// The text starts as null despite its non-nullable type until it is set.
    /// </summary>
    public string indication { get; set; } = null!;  

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }
}
