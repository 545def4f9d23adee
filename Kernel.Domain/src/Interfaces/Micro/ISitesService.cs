/*
 * Declares create, list, update and delete for sites. Create returns the new SitesViewModel, and
 * Delete takes id_mic_site.
 */
using Kernel.Domain.DTO.Configuration.Sites;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface ISitesService
    {
        Task<SitesViewModel> Create(CreateViewModel model);
        Task<List<SitesViewModel>> List();
        Task Update(UpdateViewModel model);
        Task Delete(int id_mic_site);
    }
}
