/*
 * Declares create, list, update and delete over ListModel entries, with separate create and update
 * view models and deletion by id_mic_nom.
 */
using Kernel.Domain.DTO.Configuration.Micro.CatNom;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface ICatNomService
    {
        Task Create(CreateViewModel model);
        Task<List<ListModel>> List();
        Task Update(UpdateViewModel model);
        Task Delete(int id_mic_nom);
    }
}
