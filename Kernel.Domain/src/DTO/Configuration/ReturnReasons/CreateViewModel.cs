/*
 * Carries a new return reason's text and four independent bool flags, each false unless sent, with
 * no id yet.
 */
namespace Kernel.Domain.DTO.Configuration.ReturnReasons
{
    public class CreateViewModel
    {
        public string reason { get; set; }
        public bool is_sample { get; set; }
        public bool is_work_order { get; set; }
        public bool is_tracking { get; set;}
        public bool is_send { get; set; }
    }
}
