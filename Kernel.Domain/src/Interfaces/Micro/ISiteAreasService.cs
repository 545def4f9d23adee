/*
 * Declares create, list, update and delete for site areas. Create returns the new
 * SitesAreasViewModel.
 */
using Kernel.Domain.DTO.Configuration.SitesAreas;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface ISiteAreasService
    {
        Task<SitesAreasViewModel> Create(CreateViewModel model);
        /// <summary>
        /// This overload filters by id_mic_site. The parameterless List below takes no filter.
        /// </summary>
        Task<List<SitesAreasViewModel>> List(int id_mic_site);
        Task<List<SitesAreasViewModel>> List();
        Task Update(UpdateViewModel model);
        Task Delete(int id_mic_site_area);
    }
}
