using Kernel.Domain.DTO.Configuration.WorkOrderPriority;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    /// <summary>
    /// Read-only contract for the list of work order priorities.
    /// </summary>
    public interface IWorkOrderPriorityService
    {
        Task<List<WorkOrderPriorityViewModel>> ListPriority();
    }
}
