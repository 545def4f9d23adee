/*
 * Search hit pairing a component id with its component name.
 */
namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class SearchCommonDiscountViewModel
    {
        public int id_component { get; set; }
        public string component { get; set; }
    }
}
