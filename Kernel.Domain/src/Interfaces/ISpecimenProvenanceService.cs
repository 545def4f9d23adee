/*
 * Declares specimen provenance create and update from separate models, deletion by id, and
 * listing.
 */
using Kernel.Domain.DTO.Configuration.SpecimenProvenances;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ISpecimenProvenanceService
    {
        Task Create(CreateViewModel model);
        Task Delete(int id_specimen_provenance);
        Task<List<SpecimenProvenancesViewModel>> List();
        Task Update(UpdateViewModel model);
    }
}
