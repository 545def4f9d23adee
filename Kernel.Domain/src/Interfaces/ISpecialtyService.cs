/*
 * Declares specialty listing, creation answering the created view, update, and deletion by id.
 */
using Kernel.Domain.DTO.Configuration.Specialties;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ISpecialtyService
    {
        Task<List<SpecialtyViewModel>> List();
        Task<SpecialtyViewModel> Create(CreateViewModel model);
        Task Update(UpdateViewModel model);
        Task Delete(int id_specialty);
    }
}
