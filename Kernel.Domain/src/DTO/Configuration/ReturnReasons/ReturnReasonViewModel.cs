/*
 * Returns one stored return reason with its id, its text and the same four bool flags that the
 * create and update models carry.
 */
namespace Kernel.Domain.DTO.Configuration.ReturnReasons
{
    public class ReturnReasonViewModel
    {
        public int id_return_reason { get; set; }
        public string reason { get; set; }
        public bool is_sample { get; set; }
        public bool is_work_order { get; set; }
        public bool is_tracking { get; set; }
        public bool is_send { get; set; }
    }
}
