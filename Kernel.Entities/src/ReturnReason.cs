/*
 * Stores a return reason with four flags: is_sample, is_work_order, is_tracking and is_send. Each
 * flag is a separate bool, so one reason can be marked for several of them at once.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class ReturnReason : ICreate, IUpdate, ISoftDelete
    {
        public int id_return_reason { get; set; }
        public string reason { get; set; }
        public bool is_sample { get; set; }
        public bool is_work_order { get; set; }
        public bool is_tracking { get; set; }
        public bool is_send { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
