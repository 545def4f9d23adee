namespace Kernel.Entities.Configuration
{
    /// <summary>Order an exam takes on the mobile capture tree (ExamService.MobileCapture).</summary>
    public class Finding
    {
        public int id_finding { get; set; }
        public int order { get; set; }
    }
}
