/*
 * Full work order update: order, user, patient and branch ids, optional company and special
 * discount, notes, flags for printing and sending results, the nim, and lists of doctors, pay
 * methods and tests plus devolutions.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate
{
    public class WorkOrderUpdateViewModel
    {
        #region PROPERTIES
        public int id_work_order { get; set; }
        public int id_user { get; set; }
        public int id_patient { get; set; }
        public int id_branch { get; set; }
        public int? id_company { get; set; }
        public int id_printer_point { get; set; }
        public int? id_special_discount { get; set; }
        public string observations { get; set; }
        public bool print_results { get; set; }
        public bool send_whatsapp { get; set; }
        public bool send_doctor { get; set; }
        public bool results_partial { get; set; }
        public bool send_email { get; set; }
        public string nim { get; set; }
        public string observations_general { get; set; }
        public bool valid_commont { get; set; }
        public bool checkDiscount { get; set; }
        /// <summary>
        /// Doctor and pay method items each carry their own id_work_order, and tests do too, so
        /// every item names its order apart from this parent.
        /// </summary>
        public List<WorkOrderUpdateDoctorsViewModel> listDoctors { get; set; }
        public List<WorkOrderUpdatePayMethodsViewModel> listPayMethods { get; set; }
        public List<WorkOrderUpdateTest> listTest { get; set; }
        /// <summary>
        /// A single ListDevolutions object, not a list.
        /// </summary>
        public ListDevolutions listDevolutions { get; set; }
        #endregion
    }
}
