/*
 * Test line sent when updating a quote. It matches ListQuoterTest but adds nullable
 * id_quoter_profile and id_quoter_exam for the quote rows, and it has no price_urgent.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class ListUpdateQuoterTest
    {
        public int? id_quoter_profile { get; set; }
        public int? id_quoter_exam { get; set; }
        public int? id_profile { get; set; }
        public int? id_exam { get; set; }
        public int? id_profile_price { get; set; }
        public int? id_price { get; set; }
        public bool is_urgent { get; set; }
        public bool check_specimen { get; set; }
        public List<ExamSpecimenViewModel> array_specimens { get; set; }
        public List<CurvesViewModel> curves_aux { get; set; }
    }
}
