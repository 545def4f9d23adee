/*
 * Links a doctor to a work order; id_work_order_doctor is nullable, so an entry may carry no link
 * id.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate
{
    public class WorkOrderUpdateDoctorsViewModel
    {
        #region PROPERTIES
        public int? id_work_order_doctor { get; set; }
        public int id_work_order { get; set; }
        public int id_doctor { get; set; }
        #endregion
    }
}
