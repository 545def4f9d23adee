/*
 * Records one cancellation of a work-order exam, with the user who made it, a reason from
 * CancellationReazonSample and a required origen text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Kernel.Entities.Security;

namespace Kernel.Entities.Configuration
{
    public class CancellationsGlobales : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_cancellation_global { get; set; }
        public int id_user { get; set; }
        public int id_work_order_exam { get; set; }
        public int id_return_reason { get; set; }
        [Required]
        public string origen { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// The null! initializers only silence nullable warnings. These navigations can still be
        /// null at run time when they are not loaded.
        /// </summary>
        [ForeignKey("id_user")]
        public User User { get; set; } = null!;
        [ForeignKey("id_work_order_exam")]
        public WorkOrderExam WorkOrderExam { get; set; } = null!;
        [ForeignKey("id_return_reason")]
        public CancellationReazonSample CancellationReazonSample { get; set; } = null!;
    }
}
