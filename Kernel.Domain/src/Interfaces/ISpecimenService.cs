/*
 * Declares specimen create and update from separate models, deletion by id, and listing.
 */
using Kernel.Domain.DTO.Configuration.Specimen;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ISpecimenService
    {
        Task Create(CreateViewModel model);
        Task Delete(int id_specimen);
        Task<List<SpecimenViewModel>> List();
        Task Update(UpdateViewModel model);
    }
}
