/*
 * Stored discount condition: the discount id, an optional gender and a non-nullable day_from to
 * day_to range.
 */
namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class CommonDiscountConditionView
    {
        public int id_common_discount { get; set; }
        public int? id_gender { get; set; }
        public int day_from { get; set; }
        public int day_to { get; set; }
    }
}
