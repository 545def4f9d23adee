/*
 * Declares create, update, delete and list for cultures. Create and update share CultureViewModel,
 * and delete takes only id_culture.
 */
using Kernel.Domain.DTO.Configuration.Micro.Cultures;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface ICultureService
    {
        Task Create(CultureViewModel model);
        Task Update(CultureViewModel model);
        Task Delete(int id_culture);
        Task<List<CultureViewModel>> List();

    }
}
