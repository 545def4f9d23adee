/*
 * Declares rack operations: create, update, delete and list, lookup by id or by code, and
 * finishing a rack by the id passed as the previous rack.
 */
using Kernel.Domain.DTO.Configuration.Racks;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IRackService
    {
        Task Create(RackViewModel model);
        Task Delete(int id_rack);
        Task<List<RackViewModel>> List();
        Task Update(RackViewModel model);
        Task<RackViewModel> GetRackFromId(int id_rack);
        Task<RackViewModel> GetRackFromCode(string code);
        Task FinishRack(int id_previous_rack);
    }
}
