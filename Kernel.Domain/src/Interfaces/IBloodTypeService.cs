/*
 * Declares one asynchronous call that takes no arguments and returns the blood types as
 * ListBloodTypeViewModel rows.
 */
using Kernel.Domain.DTO.Configuration.BloodType;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IBloodTypeService
    {
        Task<List<ListBloodTypeViewModel>> List();
    }
}
