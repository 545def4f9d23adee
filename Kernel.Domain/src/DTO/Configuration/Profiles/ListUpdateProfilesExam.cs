/*
 * One exam row for a profile update, carrying the same id, order and percentage members as
 * ListProfileExamCommercialLines.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ListUpdateProfilesExam
    {
        public int id_profile_exam_commercial_line { get; set; }
        public int id_profile_exam { get; set; }
        public int id_exam { get; set; }
        public int order { get; set; }
        public float percentage { get; set; }
        public float percentage_with_toma { get; set; }
        public float percentage_without_toma { get; set; }
    }
}
