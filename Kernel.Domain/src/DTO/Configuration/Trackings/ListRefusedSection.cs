/*
 * Refusal of one work order exam with a return reason id, plus the ListRefusedS flag rows that go
 * with it.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class ListRefusedSection
    {
        #region PROPERTIES
        public int id_work_order { get; set; }
        public int id_work_order_exam { get; set; }
        public int id_return_reason { get; set; }
        public List<ListRefusedS> list_refusedTracking { get; set; }
        #endregion
    }
}
