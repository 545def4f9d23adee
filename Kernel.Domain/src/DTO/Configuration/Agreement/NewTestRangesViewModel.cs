/*
 * A new test range with an optional id, a min, a nullable max and a percentage.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class NewTestRangesViewModel
    {
        public int? id_agreement_test_range { get; set; }
        public int min { get; set; }
        public int? max { get; set; }
        public float percentage { get; set; }
    }
}
