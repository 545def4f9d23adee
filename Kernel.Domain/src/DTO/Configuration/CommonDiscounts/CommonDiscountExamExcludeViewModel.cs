/*
 * Identifies by id one exam to exclude from a common discount.
 */
namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class CommonDiscountExamExcludeViewModel
    {
        public int id_exam {  get; set; }
    }
}
