/*
 * Input for testing a formula over the range init_range to end_range, with an int increment and a
 * double value.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class TestComputeViewModel
    {
        public int init_range { get; set; }
        public int end_range { get; set; }
        public string formula { get; set; }
        public double value { get; set; }
        public int increment { get; set; }
    }
}
