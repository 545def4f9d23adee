/*
 * Pairs a section name with an optional exam id.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListSectionViewModel
    {
        public string name_section { get; set; }
        public int? id_exam { get; set; }
    }
}
