/*
 * Detail view of a work order: nim, patient name, birth text, age and gender, branch, commercial
 * line and company names, flags for printing, email, WhatsApp and doctor delivery, admission date
 * text, observations, and its profiles, exams and doctors.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ViewDetailWorkOrder
    {
        public string nim { get; set; }
        public string name_patient { get; set; }
        public string patient_birth { get; set; }
        public int? age { get; set; }
        /// <summary>
        /// gender is text here, while ListPendingWorkOrder holds it as an int.
        /// </summary>
        public string gender { get; set; }
        public string name_branch { get; set; }
        public string name_commercial_line { get; set; }
        public string name_company { get; set; }
        public bool print_results { get; set; }
        public bool send_email { get; set; }
        public bool send_whatsapp { get; set; }
        public bool send_doctor { get; set; }
        public string date_addmission { get; set; }
        public string observations { get; set; }
        public List<ListProfileWorkOrder> listProfile { get; set; }
        public List<ListExamWorkOrder> listExam { get; set; }
        public List<ListDoctorsWorkOrder> listDoctorsWorkOrders { get; set; }
    }
}
