/*
 * A name with a type string, labelling an exam or a profile.
 */
namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class ExamAndProfileViewModel
    {
        public string name { get; set; }
        public string type { get; set; }
    }
}
