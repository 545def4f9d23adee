/*
 * One selectable period, stored as a numeric value with its display label.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ListPeriods
    {
        public int value { get; set; }
        public string label { get; set; }
    }
}
