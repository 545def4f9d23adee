using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class QuoterProfile
    {
        public int id_quoter_profile { get; set; }
        public int id_profile { get; set; }
        /// <summary>
        /// id_profile_price points at ProfilePrices, not at Price, unlike QuoterExam.id_price.
        /// </summary>
        public int id_profile_price { get; set; }
        public int id_quoter { get; set; }
        public bool is_urgent { get; set; }
        /// <summary>
        /// price_urgent is stored apart from is_urgent. Nothing here ties the two together.
        /// </summary>
        public decimal price_urgent { get; set; }

        [ForeignKey("id_profile")] public Profile? Profile { get; set; }
        [ForeignKey("id_profile_price")] public ProfilePrices? ProfilePrice { get; set; }
    }
}
