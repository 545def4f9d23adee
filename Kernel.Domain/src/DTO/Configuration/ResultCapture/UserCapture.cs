/*
 * Records who captured an analyte result and when: the username and full name, the captured text,
 * and the capture date as a string.
 */
namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class UserCapture
    {
        public int id_work_order_exam_analyte { get; set; }
        public string username { get; set; }
        public string full_name { get; set; }
        public string result_capture { get; set; }
        public string date_capture { get; set; }
    }
}
