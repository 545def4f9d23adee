/*
 * Gives a percentage to one exam or one profile inside a CommonDiscount. Both ids are nullable,
 * each with its own navigation, and the row belongs to the discount's DiscountTest list.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class CommonDiscountTest : ICreate, IUpdate, ISoftDelete
{
    public int id_common_discount_test { get; set;}
    public int id_common_discount { get; set; }
    public int? id_profile { get; set; }
    public int? id_exam { get; set; }
    /// <summary>
    /// Unlike the discount-wide nullable percentage, this float is never null; a row created
    /// without a value holds 0.
    /// </summary>
    public float percentage { get; set; }

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_common_discount")]
    public CommonDiscount? CommonDiscount { get; set; }
    [ForeignKey("id_exam")]
    public Exam? Exam { get; set; }
    [ForeignKey("id_profile")]
    public Profile? Profile { get; set; }

}
