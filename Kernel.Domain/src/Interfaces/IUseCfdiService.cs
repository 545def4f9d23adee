/*
 * Declares one asynchronous call that lists CFDI uses as UseCfdiViewModel objects.
 */
using Kernel.Domain.DTO.Configuration.UseCfdi;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IUseCfdiService
    {
        Task<List<UseCfdiViewModel>> List();
    }
}
