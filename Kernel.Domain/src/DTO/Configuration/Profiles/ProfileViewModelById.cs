/*
 * Full detail for one profile: codes and flags, commercial lines each with their exam rows, a
 * sampling_cost, and ListProfileExamViewModel entries. Because sampling_cost is decimal?, null
 * stays distinct from a cost of 0.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ProfileViewModelById
    {
        public int id_profile { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public string code { get; set; }
        public bool is_critic { get; set; }
        public bool is_curve { get; set; }
        public List<ListCommercialLineProfile> ListProfileCommercialLines { get; set; }
        public decimal? sampling_cost { get; set; }
        public List<ListProfileExamViewModel> listProfileExams { get; set; }
    }
}
