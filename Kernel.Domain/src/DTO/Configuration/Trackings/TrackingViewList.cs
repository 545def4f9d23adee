namespace Kernel.Domain.DTO.Configuration.Trackings
{
    /// <summary>
    /// One tracking row of a send, with the name of its status.
    /// </summary>
    public class TrackingViewList
    {
        public int? id_send { get; set; }
        public int? id_status { get; set; }
        public string name_status { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string created_by_user { get; set; }
        public DateTime created_at { get; set; }
    }
}
