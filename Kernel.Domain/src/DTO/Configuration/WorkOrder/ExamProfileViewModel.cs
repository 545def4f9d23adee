/*
 * Pairs an integer id with a free-form type string.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ExamProfileViewModel
    {
        public int id { get; set; }
        public string type { get; set; }
    }
}
