/*
 * Full row for a work order shown with its patient: ids, nim, patient, branch and company text,
 * status, payment and invoice data, and who delivered or sent results and when. It also holds the
 * order's profiles, exams and sections. WorkOrderDashboard and WorkOrderPaymetsCash each carry a
 * list of these rows.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderDetailPatient
    {
        public int id_work_order { get; set; }
        public Nullable<int> id_patient { get; set; }
        public string? nim { get; set; }
        public string? name_patient { get; set; }
        public string? income_type { get; set; }
        public string? admision_date { get; set; }
        public string? name_branch { get; set; }
        public string? membership { get; set; }
        public string? fech { get; set; }
        public int id_estatus_order { get; set; }
        public bool is_parcial { get; set; }
        public int gender { get; set; }
        public string? fechAndDate { get; set; }
        public bool paid { get; set; }
        /// <summary>
        /// idCompany and id_company are separate nullable company ids, and a serializer fills each
        /// one only from its own name.
        /// </summary>
        public Nullable<int> idCompany { get; set; }
        public string? name_company { get; set; }
        public List<ListProfileWorkOrder> listProfileWorkOrders { get; set; }
        public List<ListExamWorkOrder> listExam { get; set; }
        public List<ListSectionViewModel> listSections { get; set; }
        public bool valid_invoice { get; set; }
        public Nullable<int> id_company { get; set; }
        public string? UUID { get; set; }
        public bool is_send_email { get; set; }
        public int idpay { get; set; }
        public int id_user { get; set; }
        public decimal amount { get; set; }
        public string? nameMethod { get; set; }
        public bool send_doctor { get; set; }
        /// <summary>
        /// Each deliver, send and send2 step is recorded as a user name, a text date-and-hour and a
        /// bool.
        /// </summary>
        public string? username_deliver { get; set; }
        public string? fechAndHour_deliver { get; set; }
        public bool deliver { get; set; }
        public string? username_send { get; set; }
        public string? fechAndHour_send { get; set; }
        public bool send { get; set; } 
        public string? username_send2 { get; set; }
        public string? fechAndHour_send2 { get; set; }
        public bool send2 { get; set; }
        public string? filterPending { get; set; }
        public string? validF { get; set; }
        public string? dateFech { get; set; }
        public bool send_doctor1 { get; set; }
        public bool send_patient1 { get; set; }
        public bool is_invoiced { get; set; }
        public bool is_urgent { get; set; }
    }
}
