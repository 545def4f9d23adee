/*
 * One log row as listed, with the user shown by username and created_at carried as text rather
 * than a date.
 */
namespace Kernel.Domain.DTO.Security.Logs
{
    public class LogViewModel
    {
        public int id_log { get; set; }
        public string username { get; set; }
        public string url { get; set; }
        public string method { get; set; }
        public int status_code { get; set; }
        public string payload { get; set; }
        public string created_at { get; set; }
    }
}
