/*
 * A price for a given number_sampling under a Price row. Its price is a float while Price.price is
 * a decimal, so comparing the two needs a conversion.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class ProfileCurvePrice
    {
        public int id_profile_curve_price { get; set; }
        public int id_price { get; set; }
        public int number_sampling { get; set; }
        public float price { get; set; }

        [ForeignKey("id_price")] public Price? Prices { get; set; }
    }
}
