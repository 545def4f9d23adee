/*
 * Declares one asynchronous call that lists type rates as TypeRateViewModel objects.
 */
using Kernel.Domain.DTO.Configuration.TypeRates;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ITypeRateService
    {
        Task<List<TypeRateViewModel>> List();
    }
}
