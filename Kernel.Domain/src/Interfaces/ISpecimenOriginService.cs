/*
 * Declares specimen origin listing, creation answering the created view, update, and deletion by
 * id.
 */
using Kernel.Domain.DTO.Configuration.SpecimenOrigins;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ISpecimenOriginService
    {
        Task<List<SpecimenOriginViewModel>> List();
        Task<SpecimenOriginViewModel> Create(CreateViewModel model);
        Task Update(UpdateViewModel model);
        Task Delete(int id_specimen_origin);
    }
}
