/*
 * Wraps a single integer branch id; nothing else is carried.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListBranches
    {
        public int id_branch { get; set; }
    }
}
