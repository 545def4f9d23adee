/*
 * A nim range on one date for a branch, given by integer init_range_nim and end_range_nim bounds,
 * with a list of ListSectionsWorkSheetDay sections.
 */
using Kernel.Entities.Configuration;
using System;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderDay
{
    public class DataFromRangeNim
    {
        #region PROPERTIES
        public DateTime date_range_nim { get; set; }
        public int branch_range_nim { get; set; }
        public int init_range_nim { get; set; }
        public int end_range_nim { get; set; }
        public List<ListSectionsWorkSheetDay> list_sections { get; set; }
        #endregion
    }
}
