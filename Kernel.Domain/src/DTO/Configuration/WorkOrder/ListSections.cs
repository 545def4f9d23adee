/*
 * A section's abbreviation and name, as listed in WorkOrderViewModel.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListSections
    {
        public string abbreviation { get; set; }
        public string name { get; set; }
    }
}
