/*
 * Visible only inside this assembly; holds an exist flag and a double result.
 */
namespace Kernel.Domain.DTO.Configuration.UnitConversions
{
    internal class ConvertUnitResultModel
    {
        public bool exist { get; set; }
        public double result { get; set; }
    }
}
