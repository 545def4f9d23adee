/*
 * One test line in a quote request: an exam or profile id with its price ids, the urgency flag and
 * urgent price, and the specimen and curve selections.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class ListQuoterTest
    {
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        public int? id_profile_price { get; set; }
        public int? id_price { get; set; }
        public bool is_urgent { get; set; }
        public bool check_specimen { get; set; }
        public decimal price_urgent { get; set; }
        /// <summary>
        /// Neither list has an initializer, so each is null unless the sender fills it.
        /// </summary>
        public List<ExamSpecimenViewModel> array_specimens { get; set; }
        public List<CurvesViewModel> curves_aux { get; set; }
    }
}
