/*
 * An optional profile id, exam id and percentage for one test entry.
 */
namespace Kernel.Domain.DTO.Configuration.SpecialDiscounts
{
    public class TestViewModel
    {
        public int? id_profile { get; set; }
        public int? id_exam { get; set; }
        public float? percentage { get; set; }
    }
}
