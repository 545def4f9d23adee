/*
 * One discount range with an optional id, an integer min, a nullable max and a float percentage.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ListCurvesRangeModel
    {
        public int? id_agreement_test_range { get; set; }
        public int min { get; set; }
        public int? max { get; set; }
        public float percentage { get; set; }
    }
}
