/*
 * A payment row keyed by an integer nim, unlike the string nim in the other rows, with name,
 * paternal surname, method name and a decimal amout.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderCashNim
    {
        public int nim { get; set; }
        public string? name { get; set; } 
        public string? paternal_surname { get; set; } 
        public string? pay_method { get; set; }
        public decimal amout { get; set; }
    }
}
