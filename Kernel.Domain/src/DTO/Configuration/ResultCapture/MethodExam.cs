/*
 * An exam method option: its ids, name and code, the machine name and status, an active flag, and
 * optional app code, exam and analyte ids.
 */
namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class MethodExam
    {
        public int id_exam_method { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public int id_method { get; set; }
        public string name_machine { get; set; }
        public bool status_machine { get; set; }
        public bool is_active { get; set; }
        public int? id_app_code { get; set; }
        public int? id_exam { get; set; }
        public int? id_analyte { get; set; }
    }
}
