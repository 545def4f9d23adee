/*
 * Label and numeric value pair for a curve time choice.
 */
namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class TimesCurves
    {
        public string label { get; set; }
        public int value { get; set; }
    }
}
