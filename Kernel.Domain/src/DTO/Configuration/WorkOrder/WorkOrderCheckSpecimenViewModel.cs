/*
 * Pairs a work order id with a list of ExamSpecimenViewModel entries.
 */
using Kernel.Domain.DTO.Configuration.Exams;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderCheckSpecimenViewModel
    {
        public int id_work_order { get; set; }

        public List<ExamSpecimenViewModel> list_specimens { get; set; }
    }
}
