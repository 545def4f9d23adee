/*
 * Declares time create, update from its own model, deletion by id, and listing.
 */
using Kernel.Domain.DTO.Configuration.Time;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ITimeService
    {
        Task Create(CreateViewModel model);
        Task Delete(int id_time);
        Task<List<TimeViewModel>> List();
        Task Update(UpdateTimeViewModel model);
    }
}
