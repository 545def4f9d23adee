/*
 * Percentages of one commercial line of one package exam, the shape that ListProfileExamViewModel
 * nests as ProfileExamCommercialLine.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ProfileExamLinesViewModel
    {
        public int id_profile_exam_commercial_line { get; set; }
        public int id_profile_exam { get; set; }
        public int id_commercial_line { get; set; }
        public float percentage { get; set; }
        public float percentageMaquilaWithSampling { get; set; }
        public float percentageMaquilaWithoutSampling { get; set; }
    }
}
