using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class QuoterExam
    {
        public int id_quoter_exam { get; set; }
        public bool check_specimen { get; set; }
        public DateTime? check_specimen_date { get; set; }
        public string? curves { get; set; }
        public int id_exam { get; set; }
        /// <summary>
        /// id_price and id_quoter_profile are nullable, so an exam may be quoted without a price
        /// row or a profile.
        /// </summary>
        public int? id_price { get; set; }
        public int id_quoter { get; set; }
        public int? id_quoter_profile { get; set; }
        public bool is_urgent { get; set; }
        /// <summary>
        /// price_urgent is stored apart from is_urgent. Nothing here ties the two together.
        /// </summary>
        public decimal price_urgent { get; set; }

        [ForeignKey("id_exam")] public Exam? Exam { get; set; }
        [ForeignKey("id_price")] public Price? Price { get; set; }
        [ForeignKey("id_quoter_profile")] public QuoterProfile? QuoterProfile { get; set; }
    }
}
