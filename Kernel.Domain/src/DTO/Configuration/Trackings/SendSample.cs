/*
 * Request with the capturing user id, a process id, and nims and fech as plain strings.
 */
namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class SendSample
    {
        public int id_user_capture { get; set; }
        public int id_process { get; set; } 
        public string nims { get; set; }
        public string fech { get; set; }
    }
}
