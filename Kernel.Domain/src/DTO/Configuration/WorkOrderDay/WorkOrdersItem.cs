/*
 * Declares an empty class with no members.
 */
using Kernel.Entities.Configuration;

namespace Kernel.Domain.DTO.Configuration.WorkOrderDay
{
    public class WorkOrdersItem
    {
    }
}
