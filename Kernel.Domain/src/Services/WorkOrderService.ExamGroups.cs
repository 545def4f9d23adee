/*
 * Declares an empty part of WorkOrderService and a holder grouping work-order exams by specimen
 * and optional section.
 */
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using System.Collections.Generic;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
    }

    // Grupos de examenes por orden de trabajo
    internal class ExamGroups
    {
        public int id_specimen { get; set; }
        public int? id_section { get; set; }
        public List<WorkOrderExam> workOrderExams { get; set; }
    }
}
