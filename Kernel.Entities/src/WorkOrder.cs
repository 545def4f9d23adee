/*
 * Central work-order entity. It ties a required branch and nim to an optional patient, company,
 * priority, user and status, and carries result-delivery, payment and invoicing flags. It owns
 * lists of exams, profiles, additionals and payments. The id properties hold the stored links, and
 * each navigation marked [ForeignKey] is read through the id it names.
 */
using Kernel.Entities.Security;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrder : ICreate, IUpdate, ISoftDelete
    {
        [Required] public int id_work_order { get; set; }
        public int? id_patient { get; set; }
        [Required] public int id_branch { get; set; }
        public int? id_company { get; set; }
        public int? id_work_order_priority { get; set; }
        public int id_user { get; set; }
        public int id_income_type { get; set; }
        /// <summary>
        /// Starts as null! only to quiet nullable checks. [Required] makes nim a non-nullable
        /// column, so it must be set before saving.
        /// </summary>
        [Required] public string nim { get; set; } = null!;
        public string? password { get; set; }
        public string? observations { get; set; }
        public string? observations_sample { get; set; }
        public string? observations_general { get; set; }
        public bool print_results { get; set; }
        public bool send_email { get; set; }
        public bool send_whatsapp { get; set; }
        public bool send_doctor { get; set; }
        public bool results_partial { get; set; }
        public bool paid { get; set; }
        public int? company_consecutive_number { get; set; }
        public string? comments_print_result { get; set; }
        public string? medical_order { get; set; }
        public int id_estatus_order { get; set; }
        public bool is_invoiced { get; set; }
        public bool is_micro { get; set; }
        public bool is_pay_for_company { get; set; }
        public bool required_invoice { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }


        /// <summary>
        /// A nullable id_patient makes this link optional, so patient can be null even after
        /// loading.
        /// </summary>
        [ForeignKey("id_patient")] public Patient? patient { get; set; }
        /// <summary>
        /// Branch is required through the non-nullable id_branch. The null! initializer only
        /// silences the warning until the branch is loaded.
        /// </summary>
        [ForeignKey("id_branch")] public Branch branch { get; set; } = null!;
        [ForeignKey("id_company")] public Company? company { get; set; } = null!;
        [ForeignKey("id_income_type")] public IncomeType? IncomeType { get; set; } = null!;
        /// <summary>
        /// These lists carry no [ForeignKey]; they are filled from child rows that point back
        /// through their own id_work_order.
        /// </summary>
        public IList<WorkOrderExam>? WorkOrderExams { get; set; }
        public IList<WorkOrderProfile>? WorkOrderProfiles { get; set; }
        /// <summary>
        /// id_work_order_priority is nullable, so this navigation can be null despite its
        /// non-nullable type.
        /// </summary>
        [ForeignKey("id_work_order_priority")] public WorkOrderPriority WorkOrderPriority { get; set; }
        [ForeignKey("id_user")] public User? User { get; set; }
        [ForeignKey("id_estatus_order")] public Status? status { get; set; }
        /// <summary>
        /// virtual lets EF Core lazy-loading proxies fill these two lists when that feature is on.
        /// The exam and profile lists are not virtual.
        /// </summary>
        public virtual IList<WorkOrderAdditional> WorkOrderAdditionals { get; set; }
        public virtual IList<WorkOrderPayments>? WorkOrderPayments { get; set; }
        public int? id_price { get; set; }
        public string? client_signature { get; set; }
        public int? id_exam_group { get; set; }
    }
}
