/*
 * Pairs a component id with its name for filter lists.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ListFilterWorkOrders
{
    public int id_component { get; set; }
    public string component { get; set; }
}
