/*
 * One exam requested on a work order, either on its own or as part of a profile. It carries the
 * exam's method, price, specimen checks, urgency, cancellation, status, tax and invoicing flags.
 * It links by id to its work order, profile, exam, method, price, status and a microbiology detail
 * sample, and each [ForeignKey] navigation is read through the id it names.
 */
using Kernel.Entities.Configuration.Micro;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderExam : ICreate, IUpdate, ISoftDelete
    {
        [Required] public int id_work_order_exam { get; set; }
        [Required] public int id_work_order { get; set; }
        /// <summary>
        /// A nullable profile id lets an exam stand alone or belong to one of the order's profiles.
        /// </summary>
        public int? id_work_order_profile { get; set; }
        [Required] public int id_exam { get; set; }
        public int? id_exam_method { get; set; }
        public int? id_price { get; set; }
        public decimal? price_exam_profile { get; set; }
        public bool check_specimen { get; set; }
        public bool check_forwarded { get; set; }
        public bool refused_check_specimen { get; set; }
        /// <summary>
        /// These are three-state flags: null is distinct from false, so code reading them must
        /// handle null, false and true.
        /// </summary>
        public bool? is_wo_modified { get; set; }
        public bool? is_send1 { get; set; }
        public bool? is_send2 { get; set; }
        public bool? is_send3 { get; set; }
        public DateTime? check_specimen_date { get; set; }
        public bool is_urgent { get; set; }
        public string? comment { get; set; }
        public string? curves { get; set; }
        public bool is_canceled { get; set; }
        /// <summary>
        /// A non-nullable decimal, so it defaults to 0 on a new instance.
        /// </summary>
        public decimal price_urgent { get; set; }
        public int? id_estatus_exam { get; set; }
        public bool is_invoiced { get; set; }
        public bool enable_tax { get; set; }
        /// <summary>
        /// Optional link to a microbiology detail sample; it is null for exams without one.
        /// </summary>
        public int? id_mic_detail_sample { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_work_order")] public WorkOrder workOrder { get; set; }
        [ForeignKey("id_work_order_profile")] public WorkOrderProfile? workOrderProfile { get; set; }
        [ForeignKey("id_exam")] public Exam exam { get; set; }
        /// <summary>
        /// examMethod, Price and status have non-nullable types, but their ids are nullable, so
        /// each can be null at runtime.
        /// </summary>
        [ForeignKey("id_exam_method")] public ExamMethod examMethod { get; set; }
        [ForeignKey("id_price")] public Price Price { get; set; }
        [ForeignKey("id_estatus_exam")] public Status status { get; set; }
        [ForeignKey("id_mic_detail_sample")] public DetailSample? detail_sample { get; set; }

        /// <summary>
        /// A string with no [ForeignKey], kept apart from the int id_estatus_exam that status is
        /// read through.
        /// </summary>
        public string? id_exam_status { get; set; }
        public DateTime? collection_date { get; set; }
        /// <summary>
        /// A nullable decimal, held apart from price_exam_profile and price_urgent.
        /// </summary>
        public decimal? price { get; set; }
        public bool? buenaCalidad { get; set; }
        public DateTime? validated_at { get; set; }
        public string? sample { get; set; }
        public string? draw_code { get; set; }
    }
}
