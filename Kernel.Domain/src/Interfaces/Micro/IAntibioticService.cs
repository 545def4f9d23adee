/*
 * Declares create, update, delete and list for antibiotics. Create and update both take
 * AntibioticViewModel, and delete takes only id_antibiotic.
 */
using Kernel.Domain.DTO.Configuration.Micro.Antibiotics;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface IAntibioticService
    {
        Task Create(AntibioticViewModel model);
        Task Update(AntibioticViewModel model);
        Task Delete(int id_antibiotic);
        Task<List<AntibioticViewModel>> List();
    }
}
