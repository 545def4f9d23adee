/*
 * Links a CommonDiscount to an Exam listed in ExamExcludes. It has creation and update times but
 * no deleted_at, and it does not implement ISoftDelete.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class CommonDiscountExamExclude : ICreate, IUpdate
{
    public int id_common_discount { get; set; }
    public int id_exam { get; set;}

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }

    [ForeignKey("id_common_discount")]
    public CommonDiscount? CommonDiscount { get; set; }
    [ForeignKey("id_exam")]
    public Exam? Exam { get; set; }

}
