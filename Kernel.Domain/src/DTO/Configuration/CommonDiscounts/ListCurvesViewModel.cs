/*
 * Per-sampling discount on a profile curve price: curve id, price id, sampling number and
 * percentage.
 */
namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class ListCurvesViewModel
    {
        public int id_common_discount_test_curve { get; set; }
        public int id_profile_curve_price { get; set; }
        public int number_sampling { get; set; }
        public float percentage { get; set; }
    }
}
