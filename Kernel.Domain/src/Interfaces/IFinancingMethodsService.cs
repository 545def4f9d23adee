/*
 * Declares one asynchronous call that takes no arguments and returns the FinancingMethodsViewModel
 * list.
 */
using Kernel.Domain.DTO.Configuration.FinancingMethods;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IFinancingMethodsService
    {
        Task<List<FinancingMethodsViewModel>> List();
    }
}
