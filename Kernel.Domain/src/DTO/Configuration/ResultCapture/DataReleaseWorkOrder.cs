/*
 * A release flag paired with a list of work order exam ids.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class DataReleaseWorkOrder
    {
        public List<int> list_id_work_order_exams { get; set; }
        public bool release { get; set; }   
    }
}
