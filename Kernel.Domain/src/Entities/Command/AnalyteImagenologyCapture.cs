namespace Kernel.Entities.Command
{
    /// <summary>
    /// Imaging study behind an imaging analyte capture.
    /// </summary>
    public class AnalyteImagenologyCapture
    {
        public int id_work_order_exam_imagenology { get; set; }
        public int? id_yourself_results { get; set; }
    }
}
