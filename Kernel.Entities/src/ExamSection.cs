namespace Kernel.Entities.Configuration
{
    /// <summary>Section an exam is captured under on the mobile capture tree (ExamService.MobileCapture).</summary>
    public class ExamSection
    {
        public int id_exam_section { get; set; }
        public string? name { get; set; }
    }
}
