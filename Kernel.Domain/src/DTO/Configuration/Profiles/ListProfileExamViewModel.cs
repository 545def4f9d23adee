namespace Kernel.Domain.DTO.Configuration.Profiles
{
    /// <summary>
    /// One commercial line of one exam of a package, as listed by ProfileService.ListProfileById.
    /// </summary>
    public class ListProfileExamViewModel
    {
        public int id_exam { get; set; }
        public int id_profile_exam { get; set; }
        public int id_profile_exam_commercial_line { get; set; }
        public int? order { get; set; }
        public string name { get; set; }
        public int id_commercial_line { get; set; }
        public float percentage { get; set; }
        public float percentage_with_toma { get; set; }
        public float percentage_without_toma { get; set; }
        public ProfileExamLinesViewModel ProfileExamCommercialLine { get; set; }
    }
}
