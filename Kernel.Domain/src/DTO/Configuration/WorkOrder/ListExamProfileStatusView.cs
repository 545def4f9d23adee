/*
 * Groups, under one work order id, the status rows of its profiles and of its exams as two
 * separate lists.
 */
#nullable disable
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListExamProfileStatusView
    {
        public int id_work_order { get; set; }
        public List<ListProfileStatusView> listProfile { get; set; }
        public List<ListExamStatusView> listExam { get; set; }
    }
}
