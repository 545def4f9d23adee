/*
 * Imaging report tied to one work-order exam result. It holds text or document content, the user
 * who entered it, and an optional validating user, validation date and study status.
 */
using Kernel.Entities.Security;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderExamImagenology : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_work_order_exam_imagenology { get; set; }
        [Required]
        public int id_work_order_exam_result { get; set; }
        [Required]
        public int id_user { get; set; }
        public int? id_user_validation { get; set; }
        public string? text { get; set; }
        public string? document { get; set; }
        public DateTime? date_validation { get; set; }
        public bool? is_interface { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// The result and user links are required through non-nullable ids; only the validating
        /// user is optional.
        /// </summary>
        [ForeignKey("id_work_order_exam_result")]
        public WorkOrderExamResult WorkOrderExamResult { get; set; }
        [ForeignKey("id_user")]
        public User User { get; set; }
        [ForeignKey("id_user_validation")]
        public User UserValidation { get; set; }

        /// <summary>
        /// These trailing fields have no navigations. id_signed is a nullable bool, not an id.
        /// </summary>
        public int? id_study_status { get; set; }
        public string? observation { get; set; }
        public int? id_yourself_results { get; set; }
        public bool? id_signed { get; set; }
    }

}
