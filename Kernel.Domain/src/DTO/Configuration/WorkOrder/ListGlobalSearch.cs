/*
 * Wraps a list of ListHistoricGlobal entries as a single result object.
 */
#nullable disable
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListGlobalSearch
    {
        public List<ListHistoricGlobal> ListHistoricGlobal { get; set; }
    }
}
