/*
 * Summary of a profile: codes and flags, an exam_counter, and lists of its exams, commercial-line
 * prices and curve prices. exam_counter is set on its own, so nothing here keeps it equal to
 * ProfileExams.Count.
 */
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ProfileViewModel
    {
        public int id_profile { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public string code { get; set; }
        public bool is_critic { get; set; }
        public bool is_curve { get; set; }
        public int exam_counter { get; set; }
        public IList<ProfileExamViewModel> ProfileExams { get; set; }
        public List<PriceProfileViewModel> PriceProfileViewModel { get; set; }
        public List<ListCurvesProfileViewModel> CurveProfileViewModel { get; set; }
    }
}
