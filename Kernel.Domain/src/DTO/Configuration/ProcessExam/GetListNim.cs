/*
 * Filter for listing nims: a type, start and end dates as strings, branch ids, an optional nim,
 * section filters and an optional company id. Either list may arrive null.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.ProcessExam
{
    public class GetListNim
    {
        public string type { get; set; }
        public string date_init { get; set; }
        public string date_end { get; set; }
        public List<int> list_branches { get; set; }
        public string nim { get; set; }
        public List<ListSectionsWorkSheetDay> filtro_secciones { get; set; }
        public int? id_company { get; set; }
    }
}
