namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// No navigations: exam, result, germ and antibiotic are bare ids, and result is text.
    /// </summary>
    public class WorkOrderExamAntibiotic
    {
        public int id_work_order_exam_antibiotic { get; set; }
        public int age_group { get; set; }
        public string? degrees_microgr { get; set; }
        public int? id_analyte { get; set; }
        public int id_antibiotic { get; set; }
        public int id_germ { get; set; }
        public int id_work_order_exam { get; set; }
        public int id_work_order_exam_result { get; set; }
        public string? morphology { get; set; }
        public string? observation { get; set; }
        public string? result { get; set; }
    }
}
