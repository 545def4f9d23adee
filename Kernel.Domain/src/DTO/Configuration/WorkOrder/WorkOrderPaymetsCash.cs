/*
 * Wraps a list of WorkOrderDetailPatient rows, which validation rejects when null.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderPaymetsCash
    {
        [Required]
        public List<WorkOrderDetailPatient> WorkOrderDetailPatient {get; set;}
    }
}
