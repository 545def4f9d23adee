/*
 * Names one work order test by code and name; both link ids are nullable, so either may be absent.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListDetailWorkOrderTest
    {
        public int? id_work_order_exam { get; set; }
        public int? id_work_order_profile { get; set; }
        public string code_test { get; set; }
        public string name_test { get; set; }
    }
}
