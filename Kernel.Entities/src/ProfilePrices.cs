/*
 * A profile's price at a branch and commercial line, with a discount percentage, a type_price
 * label and a created_at time. id_profile is nullable and has no navigation.
 */
namespace Kernel.Entities.Configuration
{
    public class ProfilePrices : ICreate
    {
        public int id_profile_price { get; set; }
        public decimal discount_percentage { get; set; }
        public int id_branch { get; set; }
        public int id_commercial_line { get; set; }
        public int? id_profile { get; set; }
        public decimal price { get; set; }
        public string? type_price { get; set; }
        public DateTime created_at { get; set; }
    }
}
