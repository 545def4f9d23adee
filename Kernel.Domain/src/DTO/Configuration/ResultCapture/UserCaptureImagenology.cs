/*
 * Has the same shape as UserCapture but is keyed by the work order exam imagenology id, for
 * imaging captures.
 */
namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class UserCaptureImagenology
    {
        public int id_work_order_exam_imagenology { get; set; }
        public string username { get; set; }
        public string full_name { get; set; }
        public string result_capture { get; set; }
        public string date_capture { get; set; }
    }
}
