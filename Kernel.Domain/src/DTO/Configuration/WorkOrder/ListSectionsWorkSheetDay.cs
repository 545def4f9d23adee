/*
 * A section id with an optional name, as listed in WorkSheetDayViewModel.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListSectionsWorkSheetDay
    {
        public int id_section { get; set; }
        public string? name { get; set; }
    }
}
