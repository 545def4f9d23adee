/*
 * A curve being edited on a work-order exam: price ids, sampling count, decimal price, an exist
 * flag, and its list of time value-label pairs.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderEditProfileCurve
    {
        public int id_work_order_exam { get; set; }
        public int id_profile_curve_price { get; set; }
        public int id_price { get; set; }
        public int number_sampling { get; set; }
        public decimal price { get; set; }
        public bool exist { get; set; }
        public List <WorkOrderTimeCurveModel> ListTimeCurves { get; set; }
    }
}
