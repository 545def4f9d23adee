/*
 * Gives a percentage to one ProfileCurvePrice under a CommonDiscountTest, so each curve price of a
 * discounted test can carry its own rate.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class CommonDiscountTestCurve : ICreate, IUpdate, ISoftDelete
{
    public int id_common_discount_test_curve { get; set; }
    
    public int id_common_discount_test { get; set; }
    
    /// <summary>
    /// Both foreign keys are non-nullable ints, so every row names a test and a curve price.
    /// </summary>
    public int id_profile_curve_price { get; set; }
    
    public float percentage { get; set; }

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_common_discount_test")]
    public CommonDiscountTest? CommonDiscountTest { get; set; }
    [ForeignKey("id_profile_curve_price")]
    public ProfileCurvePrice? ProfileCurvePrice { get; set; }

}
