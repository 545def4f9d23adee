/*
 * Reads every work order priority and returns it as a value and label pair, with the highest
 * priority first.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.WorkOrderPriority;
using Kernel.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class WorkOrderPriorityService : IWorkOrderPriorityService
    {
        private readonly DbContextKernel _context;

        public WorkOrderPriorityService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task<List<WorkOrderPriorityViewModel>> ListPriority()
        {
            // The id becomes value and the name becomes label, so the list can feed a selection
            // control directly.
            return await _context.WorkOrderPriority.OrderByDescending(wp => wp.priority).Select(wp => new WorkOrderPriorityViewModel() { value = wp.id_work_order_priority, label=wp.name }).ToListAsync();
        }

    }
}
