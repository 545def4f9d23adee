/*
 * Holds a validation flag, a message and a double result.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ResultValidateCompute
    {
        public bool validacion { get; set; }
        public string msg { get; set; }
        public double result { get; set; }
    }
}
