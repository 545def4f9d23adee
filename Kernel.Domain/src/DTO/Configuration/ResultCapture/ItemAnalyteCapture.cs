/*
 * One analyte value to save: its id and captured text, the exam and optional work order exam, the
 * analyte type, method ids, sub id, file flag, and the ids of the age-gender range and alerts.
 */
namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class ItemAnalyteCapture
    {
        public int id { get; set; }
        public string capture { get; set; }
        public int id_exam { get; set; }
        public int? id_work_order_exam { get; set; }
        public int id_type_analyte { get; set; }
        public int? id_exam_method_main { get; set; }
        public int? id_exam_method { get; set; }
        public int id_app_code_or_method_exam { get; set; }
        public string sub_id { get; set; }
        public bool is_file { get; set; }
        public int id_analyte_age_gender_range { get; set; }
        public int id_analyte_number_alert { get; set; }
        /// <summary>
        /// The text alert ids come as one string, unlike the single int ids beside them.
        /// </summary>
        public string ids_analyte_text_alerts { get; set; }
    }
}
