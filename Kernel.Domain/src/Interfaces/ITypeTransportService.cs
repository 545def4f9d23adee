/*
 * Declares list, create, update and delete for transport types, plus a lookup of the preparations
 * tied to one id_type_transport. Create returns the new view model.
 */
using Kernel.Domain.DTO.Configuration.TypeTransports;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ITypeTransportService
    {
        Task<List<TypeTransportViewModel>> List();
        Task<TypeTransportViewModel> Create(CreateViewModel model);
        Task Update(UpdateViewModel model);
        Task Delete(int id_type_transport);
        Task<List<PreparationsTypeTransportViewModel>> GetPreparations(int id_type_transport);
    }
}
