/*
 * One analyte line under a work-order exam result. Its value can be a number, text or precoded
 * text, and it can also name a bacterium, an identification test, alert and range references, and
 * the users who entered and validated it. Only id_work_order_exam_result is non-nullable, so every
 * row belongs to a result and all other links are optional.
 */
using Kernel.Entities.Configuration.Micro;
using Kernel.Entities.Security;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderExamAnalyte : ICreate, IUpdate, ISoftDelete
    {
        public int id_work_order_exam_analyte { get; set; }
        public int id_work_order_exam_result { get; set; }
        public int? id_analyte { get; set; }
        public int? id_method { get; set; }
        public int? id_app_code_or_method_exam { get; set; }
        public int? id_mic_bacterium { get; set; }
        public int? id_mic_identification_test { get; set; }
        public int? id_user { get; set; }
        public int? id_precoded_text { get; set; }
        public bool is_curve { get; set; }
        public int? number_sampling { get; set; }
        /// <summary>
        /// A float, so a value such as 0.1 is stored only approximately.
        /// </summary>
        public float? number { get; set; }
        public string? text { get; set; }
        public DateTime? date_validation { get; set; }
        public int? id_user_validation { get; set; }
        public bool? is_interface { get; set; }
        public string? comments { get; set; }
        public bool print_chart { get; set; }
        public int? id_analyte_age_gender_range { get; set; }
        public int? id_analyte_number_alert { get; set; }
        /// <summary>
        /// A string rather than an int id, with no navigation.
        /// </summary>
        public string? ids_analyte_text_alerts { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_work_order_exam_result")] public WorkOrderExamResult WorkOrderExamResult { get; set; }
        [ForeignKey("id_precoded_text")] public PrecodedText PrecodedText { get; set; }
        /// <summary>
        /// User is read through id_user and UserValidation through id_user_validation, so one row
        /// can name two different users.
        /// </summary>
        [ForeignKey("id_user")] public User User { get; set; }
        [ForeignKey("id_user_validation")] public User UserValidation { get; set; }
        [ForeignKey("id_mic_bacterium")] public Bacterium Bacterium { get; set; }
        [ForeignKey("id_mic_identification_test")] public IdentificationTest IdentificationTest { get; set; }
        /// <summary>
        /// Plain ids with no navigation.
        /// </summary>
        public int? id_app_code { get; set; }
        public int? id_device { get; set; }
        /// <summary>
        /// Optional because id_analyte is nullable.
        /// </summary>
        [ForeignKey("id_analyte")] public Analyte? Analyte { get; set; }
    }
}
