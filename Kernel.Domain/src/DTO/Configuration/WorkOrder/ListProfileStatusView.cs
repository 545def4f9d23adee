/*
 * A profile on a work order with nullable order-profile and status ids, the profile name, and the
 * status view of each exam under it.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListProfileStatusView
    {
        public Nullable<int> id_work_order_profile { get; set; }
        public int id_profile { get; set; }
        public Nullable<int> id_status { get; set; }
        public string? name_profile { get; set; }
        public List<ListExamStatusView> listExam { get; set; }
    }
}
