/*
 * Links one Exam to one Transport by id, with a navigation to each and creation, update and
 * deletion times. The class has no id of its own.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class ExamTransport : ICreate, IUpdate, ISoftDelete
{
    public int id_exam { get; set; }
    public int id_transport { get; set; }

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_exam")]
    public Exam? Exam { get; set; }
    [ForeignKey("id_transport")]
    public Transport? Transport { get; set; }

}
