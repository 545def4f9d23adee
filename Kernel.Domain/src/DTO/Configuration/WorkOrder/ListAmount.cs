/*
 * Internal class holding only a nim string, visible within its own assembly.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    internal class ListAmount
    {
        public string nim { get; set; }
    }
}
