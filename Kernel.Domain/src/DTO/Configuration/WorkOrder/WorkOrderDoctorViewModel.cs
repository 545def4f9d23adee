/*
 * Links a doctor to a work order through the order-doctor row id.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderDoctorViewModel
    {
        public int id_work_order_doctor { get; set; }
        public int id_work_order { get; set; }
        public int id_doctor { get; set; }
    }
}
