/*
 * Declares asynchronous area maintenance: create, update, delete by id, and list; Create and
 * Update both take an AreaViewModel.
 */
using Kernel.Domain.DTO.Configuration.Areas;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IAreaService
    {
        Task Create(AreaViewModel model);
        Task Delete(int id_area);
        Task<List<AreaViewModel>> List();
        Task Update(AreaViewModel model);
    }
}
