/*
 * A captured analyte value: the user, an optional precoded text id, a number or free text, the
 * method and interface flag, comments, an optional base64 file with its flag, and a chart print
 * flag.
 */
namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class ExamAnalyteCapture
    {
        public int? id_user { get; set; }
        public int? id_precoded_text { get; set; }
        public float? number { get; set; }
        public string text { get; set; }
        public int? id_exam_method { get; set; }
        public bool? is_interface { get; set; }
        public string comments { get; set; }
        public bool is_file { get; set; }
        public string file_base64 { get; set; }
        public bool print_chart { get; set; }
    }
}
