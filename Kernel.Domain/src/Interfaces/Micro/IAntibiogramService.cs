/*
 * Declares create, update, delete and list for antibiograms, all on AntibiogramViewModel, plus a
 * lookup of the antibiograms tied to one id_mic_bacterium.
 */
using Kernel.Domain.DTO.Configuration.Micro.Antibiograms;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface IAntibiogramService
    {
        Task Create(AntibiogramViewModel model);
        Task Update(AntibiogramViewModel model);
        Task Delete(int id_antibiogram);
        Task<List<AntibiogramViewModel>> List();
        Task<List<AntibiogramViewModel>> GetAntibiogramFromBacterium(int id_mic_bacterium);

    }
}
