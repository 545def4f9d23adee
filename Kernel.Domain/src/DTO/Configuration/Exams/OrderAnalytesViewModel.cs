/*
 * A leaf item with a string id and content, nested in OrderAnalytesGroupViewModel.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class OrderAnalytesViewModel
    {
        public string id { get; set; }
        public string content { get; set; }
    }
}
