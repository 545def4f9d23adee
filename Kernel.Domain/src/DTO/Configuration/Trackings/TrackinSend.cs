/*
 * A nim with user, process and work order ids, plus nullable start and end times.
 */
using System;

namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class TrackinSend
    {
        public string nim { get; set; }
        public int id_user { get; set; }
        public int id_process { get; set; }
        public int id_work_order { get; set; }
        public DateTime? init_time { get; set; }
        public DateTime? end_time { get; set; }
    }
}
