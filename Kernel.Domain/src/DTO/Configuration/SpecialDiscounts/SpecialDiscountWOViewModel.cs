/*
 * Carries only a percentage, as a non-nullable double.
 */
namespace Kernel.Domain.DTO.Configuration.SpecialDiscounts
{
    public class SpecialDiscountWOViewModel
    {
        public double percentage { get; set; }
    }
}
