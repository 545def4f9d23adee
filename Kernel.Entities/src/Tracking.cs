/*
 * Logs one tracked step for a nim: its process, user and times. It has optional links to a work
 * order, a patient sample collection, their exams, a rack, a section, a send and a status.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Tracking : ICreate, IUpdate, ISoftDelete
    {
        public int id_tracking { get; set; }
        public string? nim { get; set; }
        public int? id_work_order { get; set; }
        public int? id_patient_sample_collection { get; set; }
        public int? id_work_order_exam { get; set; }
        public int? id_patient_sample_collection_exam { get; set; }
        public int id_user { get; set; }
        public int? id_rack_available { get; set; }
        public int id_process { get; set; }
        /// <summary>
        /// init_time is non-nullable while end_time and minutes are nullable, so a row can be
        /// stored before its end is known.
        /// </summary>
        public DateTime init_time { get; set; }
        public DateTime? end_time { get; set; }
        public int? minutes { get; set; }
        public bool is_sampling { get; set; }
        public bool is_refused { get; set; }
        /// <summary>
        /// id_return_reason has no navigation property here, so the ReturnReason row is fetched by
        /// id.
        /// </summary>
        public int? id_return_reason { get; set; }
        public int? id_section { get; set; }
        /// <summary>
        /// A shipment's entries (ListBySend): the send, its status, what was logged and by whom.
        /// </summary>
        public int? id_send { get; set; }
        public int? id_status { get; set; }
        public string? name { get; set; }
        public string? description { get; set; }
        public string? created_by_user { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// Only Status and WorkOrderExams are navigations. Both of their foreign keys are nullable,
        /// so either may be null.
        /// </summary>
        [ForeignKey("id_status")] public Status? Status { get; set; }
        [ForeignKey("id_work_order_exam")] public WorkOrderExam? WorkOrderExams { get; set; }
    }
}
