/*
 * Holds a double increment and a double result.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ResultTestCompute
    {
        public double increment { get; set; }
        public double result { get; set; }
    }
}
