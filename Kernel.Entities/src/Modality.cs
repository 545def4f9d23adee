namespace Kernel.Entities.Configuration
{
    /// <summary>Imaging modality of an exam (ExamService.MobileCapture tells X-ray, MRI, ultrasound and mammography apart by its id).</summary>
    public class Modality
    {
        public int id { get; set; }
    }
}
