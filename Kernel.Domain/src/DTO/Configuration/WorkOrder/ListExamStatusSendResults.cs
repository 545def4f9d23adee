/*
 * One exam's status row with a check_box flag; unlike ListExamStatusView it carries no work order
 * profile id.
 */
#nullable disable
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListExamStatusSendResults
    {
        public int id_exam { get; set; }
        public string name { get; set; }
        public int? id_estatus { get; set; }
        public int? id_work_order_exam { get; set; }
        public bool check_box { get; set; }
    }
}
