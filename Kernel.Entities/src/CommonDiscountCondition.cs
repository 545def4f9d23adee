/*
 * Holds an optional gender and an optional day_from to day_to range for one CommonDiscount, which
 * reaches it through DiscountCondition.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class CommonDiscountCondition
{
    public int id_common_discount_condition { get; set; }
    public int id_common_discount { get; set;}
    public int? id_gender { get; set;}
    /// <summary>
    /// day_from and day_to are each nullable, so either bound can be missing.
    /// </summary>
    public int? day_from { get; set; }
    public int? day_to { get; set; }

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_common_discount")]
    public CommonDiscount? CommonDiscount { get; set; }

}
