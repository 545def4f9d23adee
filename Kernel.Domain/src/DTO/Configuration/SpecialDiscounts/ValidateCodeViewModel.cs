/*
 * The result of checking a discount code: its id, optional percentage and used_at, an
 * is_all_validate_in_exams flag, and the tests it covers.
 */
namespace Kernel.Domain.DTO.Configuration.SpecialDiscounts
{
    public class ValidateCodeViewModel
    {
        public int id_special_discount { get; set; }
        public float? percentage { get; set; }
        public DateTime? used_at { get; set; }
        public bool is_all_validate_in_exams { get; set; }
        public List<TestViewModel> ExamProfileInclude { get; set; }
    }
}
