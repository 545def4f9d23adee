/*
 * Curve data for a work order exam: price ids, a decimal price, a number of samplings and the
 * curve times in listTimeCurves.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate
{
    public class WorkOrderUpdateCurves
    {
        #region PROPERTIES
        /// <summary>
        /// Nullable, so a curve may come without an exam row id or a profile price id.
        /// </summary>
        public int? id_work_order_exam { get; set; }
        public int? id_profile_price { get; set; }
        public int id_profile_curve_price { get; set; }
        public int id_price { get; set; }
        public bool exist { get; set; }
        public int number_sampling { get; set; }
        public decimal price { get; set; }
        public List<ListTimeCurvesViewModel> listTimeCurves { get; set; }
        #endregion
    }
}
