/*
 * A specimen id with two flags, check_specimen and check_forwarded.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate
{
    public class SpecimenExamVIewModel
    {
        public int id_specimen { get; set; }
        public bool check_specimen { get; set; }
        public bool check_forwarded { get; set; }
    }
}
