/*
 * Requests a discount for a user, with an optional overall percentage, a percentage_global flag
 * and per-test entries that each carry their own percentage.
 */
namespace Kernel.Domain.DTO.Configuration.SpecialDiscounts
{
    public class CreateViewModel
    {
        public int id_user { get; set; }
        public float? percentage { get; set; }
        public bool percentage_global { get; set; }
        public List<TestViewModel> ExamProfileInclude { get; set; }
    }
}
