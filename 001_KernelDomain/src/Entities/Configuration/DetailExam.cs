namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Kind of a line in an exam or profile listing, written after the id in id_exam_line
    /// ("12-1" for exam 12, "12-2" for profile 12).
    /// </summary>
    public enum DetailExam
    {
        Exam = 1,
        Profile = 2
    }
}
