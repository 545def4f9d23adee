/*
 * Asynchronously lists additional items as view models for the given id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.Additional;

namespace Kernel.Domain.Interfaces
{
    public interface IAdditionalService
    {
        Task<List<AdditionalViewModel>> List(int id_additional);
    }
}
