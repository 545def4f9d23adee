namespace Kernel.Domain.DTO.Security.Logs
{
    /// <summary>
    /// Filters of the log listing. Each one left empty is not applied. User ids arrive as text,
    /// where "null" stands for requests made with no user; from and to are "yyyy-MM-dd" dates.
    /// </summary>
    public class LogFilter
    {
        public List<string> ids_users { get; set; }
        public string url { get; set; }
        public string method { get; set; }
        public int? status_code { get; set; }
        public string from { get; set; }
        public string to { get; set; }
    }
}
