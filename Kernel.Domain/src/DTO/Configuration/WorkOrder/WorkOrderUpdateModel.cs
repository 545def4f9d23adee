/*
 * Full edit model of a work order: order, patient, branch and company ids, income type and special
 * discount, nim, priority name and observations, delivery and payment flags, patient identity and
 * address text, branch and company names, and tax settings. It also carries the tests as
 * ListTestUpdateViewModel items, the exam and profile indications, payments, doctors, and
 * ListaDevolution rows.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderUpdateModel
    {
        public int id_work_order { get; set; }
        public int id_patient { get; set; }
        public int id_branch { get; set; }
        public Nullable<int> id_company { get; set; }
        public int id_income_type { get; set; }
        public Nullable<int> id_special_discount { get; set; }
        public string? nim { get; set; }
        public string? name_priority_work_order { get; set; }
        public string? observations { get; set; }
        public string? observations_sample { get; set; }
        public string? observations_general { get; set; }
        public string? membership { get; set; }
        public bool print_results { get; set; }
        public bool send_whatsapp { get; set; }
        public bool send_doctor { get; set; }
        public bool results_partial { get; set; }
        public bool send_email { get; set; }
        public bool paid { get; set; }
        public string name_patient { get; set; }
        public string? paternal_surname { get; set; }
        public string? maternal_surname { get; set; }
        /// <summary>
        /// birthday and gender are held as text here, and age is nullable, so a missing age stays
        /// null instead of becoming 0.
        /// </summary>
        public string birthday { get; set; }
        public Nullable<int> age { get; set; }
        public string? curp { get; set; }
        public string gender { get; set; }
        public string? phone { get; set; }
        public string? email { get; set; }
        public bool is_complete { get; set; }
        public string? cp { get; set; }
        public string? address { get; set; }
        public string? colony { get; set; }
        public string name_branch { get; set; }
        public string name_company { get; set; }
        public bool config_iva { get; set; }
        public bool checkDiscount { get; set; }
        /// <summary>
        /// value_iva is a double while each test's price is decimal, so computing tax on a price
        /// requires converting one of the two types.
        /// </summary>
        public double value_iva { get; set; }
        public bool is_pay_for_company { get; set; }
        public bool required_invoice { get; set; }
        public List<ListTestUpdateViewModel> ListTest { get; set; }
        public List<ListIndications> listIndicationsExams { get; set; }
        public List<ListIndicationProfile> listIndicationsProfile { get; set; }
        public List <ListUpdatePayMethods> listPayMethods { get; set; }
        public List <ListDoctors> listDoctors { get; set; }
        public List<ListaDevolution> listdevolution { get; set; }
    }
    /// <summary>
    /// ListaDevolution is one devolution row of a work order, tied to a nullable exam or profile
    /// line, with a decimal amount, tax and discount amount.
    /// </summary>
    public class ListaDevolution
    {
        public int id_work_order_devolution { get; set; }
        public int id_work_order { get; set; }
        public Nullable<int> id_work_order_exam { get; set; }
        public Nullable<int> id_work_order_profile { get; set; }
        public decimal amount { get; set; } 
        public decimal iva { get; set; } 
        public decimal discount_amount { get; set; } 
    }
}
