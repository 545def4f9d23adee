/*
 * Declares asynchronous upkeep of preparation type transports; Create hands back a
 * PreparationTypeTransportViewModel, while Update and Delete return no result.
 */
using Kernel.Domain.DTO.Configuration.PreparationTypeTransports;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IPreparationTypeTransportService
    {
        Task<List<PreparationTypeTransportViewModel>> List();
        Task<PreparationTypeTransportViewModel> Create(CreateViewModel model);
        Task Update(UpdateViewModel model);
        Task Delete(int id_preparation_type_transport);
    }
}
