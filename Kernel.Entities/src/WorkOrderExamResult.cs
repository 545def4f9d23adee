/*
 * Result record for one work-order exam. It holds release and first-impression dates, a user and
 * antibiogram text, and analyte and imaging rows point to it through id_work_order_exam_result.
 */
using Kernel.Entities.Security;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderExamResult : ICreate, IUpdate, ISoftDelete
    {
        public int id_work_order_exam_result { get; set; }
        /// <summary>
        /// Both id_exam and id_work_order_exam are required, so the exam can be reached directly as
        /// well as through the work-order exam.
        /// </summary>
        public int id_exam { get; set; }
        public int? id_exam_method { get; set; }
        public int? id_app_code_method { get; set; }
        public int id_work_order_exam { get; set; }
        public DateTime? release_date { get; set; }
        public int? id_user { get; set; }
        public DateTime? first_impresion { get; set; }
        /// <summary>
        /// Stored as a string, not as a link to the Antibiogram catalog.
        /// </summary>
        public string? antibiogram { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_user")] public User? User { get; set; }
        [ForeignKey("id_work_order_exam")] public WorkOrderExam WorkOrderExam { get; set; }
        [ForeignKey("id_exam")] public Exam Exam { get; set; }
        /// <summary>
        /// id_status and id_analyte have no navigation. validated is nullable, so null is distinct
        /// from false.
        /// </summary>
        public int? id_status { get; set; }
        public bool? validated { get; set; }
        public int? id_analyte { get; set; }
    }
}
