/*
 * Discount condition input in which the gender and both day bounds can be omitted.
 */
namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class CommonDiscountConditionsViewModel
    {
        public int? id_gender { get; set; }
        public int? day_from { get; set; }
        public int? day_to { get; set; }
    }
}
