/*
 * One selectable row for printing: work order and exam ids, optional profile and status ids, a
 * name, a check_box flag and nested ListExamStatusView entries. ListExamSendResults has the same
 * members.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class ListExamPrintView
    {
        public int id_work_order { get; set; }
        public int id_work_order_exam { get; set; }
        public int? id_work_order_profile { get; set; }
        public int? id_estatus  { get; set; }
        public int? id_profile { get; set; }
        public int? id_exam { get; set; }
        public string name { get; set; }
        public bool check_box { get; set; }
        public List<ListExamStatusView> listExam { get; set; }
    }
}
