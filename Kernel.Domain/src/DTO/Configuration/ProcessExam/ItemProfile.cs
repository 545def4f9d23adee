/*
 * One work-order profile with its ItemExam children; exams is null until assigned.
 */
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.ProcessExam
{
    public class ItemProfile
    {
        public int id_work_order_profile { get; set; }
        public int id_profile { get; set; }
        public string name { get; set; }
        public List<ItemExam> exams { get; set; }
    }
}
