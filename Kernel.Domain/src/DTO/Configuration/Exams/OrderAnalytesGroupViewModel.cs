/*
 * A group node with a string id and content, holding its child analyte items in subItems.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class OrderAnalytesGroupViewModel
    {
        public string id { get; set; }
        public string content { get; set; }
        public List<OrderAnalytesViewModel> subItems { get; set; }

    }
}
