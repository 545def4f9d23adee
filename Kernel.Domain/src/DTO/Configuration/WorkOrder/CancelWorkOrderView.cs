/*
 * Carries a cancellation request for one work order: the acting user, an authorizing username and
 * password, a return reason id, and the refund figures.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class CancelWorkOrderView
    {
        public int id_work_order { get; set; }
        public int id_user { get; set; }
        public string user_autorize { get; set; }
        public string password_autorize { get; set; }
        public int id_return_reason_woc { get; set; }
        public int percentage_return { get; set; }
        public double total_devolution { get; set; }
    }
}
