/*
 * Identifies by id one section linked to a common discount.
 */
namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class CommonDiscountSectionViewModel
    {
        public int id_section { get; set; }
    }
}
