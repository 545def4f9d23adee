/*
 * Gathers what a printed ticket carries: nim and password, receptionist and patient details,
 * admission, service and delivery data, company and branch details, the tested items, payment
 * methods, pending specimens, totals, and send or print flags. The totals are separate double
 * fields, and nothing here sums them from test. A caller must keep subtotal, urgency, discount,
 * totalTax and totalCredit consistent with the lines. Every list is null until assigned.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.PrintTicket
{
    public class PrintTicketViewModel
    {
        public string nim { get; set; }
        public string password { get; set; }
        public string receptionist_name { get; set; }
        public string name_patient { get; set; }
        public string p_surname { get; set; }
        public string m_surname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string birthday { get; set; }
        public string gender { get; set; }
        public string date { get; set; }
        public string type_admission { get; set; }
        public string type_service { get; set; }
        /// <summary>
        /// type_delivery is a bool, unlike the string type_ fields around it, and date_delivery is
        /// set on its own.
        /// </summary>
        public bool type_delivery { get; set; }
        public string date_delivery { get; set; }
        public string info_health { get; set; }
        /// <summary>
        /// This is nullable, so a ticket with no company leaves it null; name_company is a separate
        /// string that nothing here keeps in step with it.
        /// </summary>
        public int? id_company { get; set; }
        public string name_company { get; set; }
        public string logo_branch { get; set; }
        public string code_branch { get; set; }
        public string name_branch { get; set; }
        public string address_branch { get; set; }
        public string colony { get; set; }
        public string state_branch { get; set; }
        public string phone_brach { get; set; }
        public string url_branch { get; set; }
        public string whatsapp_branch { get; set; }
        public List<ListTestTicket> test { get; set; }
        public List<ListPayMethods> payMethods { get; set; }
        public List<ListPendingSpecimen> pendingSpecimens { get; set; }
        public double subtotal { get; set; }
        public double urgency { get; set; }
        public double discount { get; set; }
        public double totalTax { get; set; }
        public double totalCredit { get; set; }
        public int id_estatus { get; set; }
        public bool send_email_patient { get; set; }
        public bool send_results_doctor { get; set; }
        public bool print_results { get; set; }
        public bool send_whatsapp { get; set; }
        public string observations { get; set; }
        public bool require_invoice { get; set; }
        public string name_doctor  { get; set; }
    }
}
