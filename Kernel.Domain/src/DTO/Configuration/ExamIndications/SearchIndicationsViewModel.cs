/*
 * Pairs a string id_component with its display text.
 */
namespace Kernel.Domain.DTO.Configuration.ExamIndications
{
    public class SearchIndicationsViewModel
    {
        public string id_component { get; set; }
        public string component { get; set; }
    }
}
