/*
 * One exam's status row: nullable status, work order exam and work order profile ids, plus a
 * check_box selection flag.
 */
#nullable disable
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListExamStatusView
    {
        public int id_exam { get; set; }
        public string name { get; set; }
        public int? id_estatus { get; set; }
        public int? id_work_order_exam { get; set; }
        public int? id_work_order_profile { get; set; }
        public bool check_box { get; set; }
    }
}
