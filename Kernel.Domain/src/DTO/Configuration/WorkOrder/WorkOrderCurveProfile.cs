/*
 * A curve price option for a profile: price ids, exist and selected flags, a sampling count, a
 * decimal price, and one time value-label pair.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderCurveProfile
    {
        public int id_profile_curve_price { get; set; }
        public int id_price { get; set; }
        public bool exist { get; set; }
        public bool selected { get; set; }
        public int number_sampling { get; set; }
        public decimal price { get; set; }
        public WorkOrderTimeCurveModel time { get; set; }
    }
}
