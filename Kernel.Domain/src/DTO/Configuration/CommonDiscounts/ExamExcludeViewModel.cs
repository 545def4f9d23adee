/*
 * Carries only the name of an excluded exam for display.
 */
namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class ExamExcludeViewModel
    {
        public string name { get; set; }
    }
}
