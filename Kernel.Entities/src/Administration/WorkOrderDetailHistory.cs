/*
 * Log entry of an action on one work order detail, holding the user who did it, a description and
 * a status.
 */
namespace Kernel.Entities.Administration
{
    public class WorkOrderDetailHistory
    {
        public int id_work_order_detail_history { get; set; }
        public string? action { get; set; }
        public string? description { get; set; }
        public int id_user { get; set; }
        public int id_work_order_detail { get; set; }
        public int status { get; set; }
    }
}
