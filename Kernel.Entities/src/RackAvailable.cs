using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class RackAvailable
    {
        public int id_rack_available { get; set; }
        public int actual_id_process { get; set; }
        public int actual_position_process { get; set; }
        public string? area { get; set; }
        public DateTime? end_time { get; set; }
        public int? id_rack { get; set; }
        public DateTime init_time { get; set; }
        public bool isAvailable { get; set; }
        /// <summary>
        /// The next process and position are nullable, while the actual and ultimate ones read as 0
        /// when unset.
        /// </summary>
        public int? next_id_process { get; set; }
        public int? next_position_process { get; set; }
        public bool reserved { get; set; }
        public int ultimate_position_process { get; set; }

        /// <summary>
        /// ForeignKey names id_rack_available on Tracking, the child, not the key of this class.
        /// </summary>
        [ForeignKey("id_rack_available")] public ICollection<Tracking>? Tracking { get; set; }
    }
}
