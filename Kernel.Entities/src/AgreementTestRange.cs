/*
 * Range from min to an optional max for one agreement test, with a float percentage and an
 * optional profile curve price id.
 */
namespace Kernel.Entities.Configuration
{
    public class AgreementTestRange : ICreate
    {
        public int id_agreement_test_ranges { get; set; }
        public int id_agreement_test { get; set; }
        public int? id_profile_curve_price { get; set; }
        public int? max { get; set; }
        public int min { get; set; }
        public float percentage { get; set; }
        public DateTime created_at { get; set; }
    }
}
