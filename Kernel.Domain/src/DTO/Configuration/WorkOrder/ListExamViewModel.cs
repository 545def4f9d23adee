/*
 * Names an exam by its display name, code and alias strings.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListExamViewModel
    {
        public string name { get; set; }
        public string code { get; set; }
        public string alias { get; set; }
    }
}
