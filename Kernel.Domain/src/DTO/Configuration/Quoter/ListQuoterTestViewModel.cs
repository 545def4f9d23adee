/*
 * One test line of a saved quote as read back. It holds the quote id, the quote-exam or
 * quote-profile row id, the exam or profile, price ids, code, name, price, urgency, specimen data
 * and curves.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class ListQuoterTestViewModel
    {
        public int id_quoter { get; set; }
        public int? id_quoter_profile { get; set; }
        public int? id_quoter_exam { get; set; }
        public int? id_profile { get; set; }
        /// <summary>
        /// Unlike id_profile, id_exam is non-nullable here, so a line with no exam set carries 0
        /// rather than null.
        /// </summary>
        public int id_exam { get; set; }
        public int? id_profile_price { get; set; }
        public int? id_price { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public float price { get; set; }
        public bool is_urgent { get; set; }
        public string name_specimen { get; set; }
        public bool check_specimen { get; set; }
        public List<ExamSpecimenViewModel> array_specimens { get; set; }
        public List<CurvesViewModel> curves_aux { get; set; }
    }
}
