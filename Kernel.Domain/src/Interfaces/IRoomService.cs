/*
 * Declares room create, update, delete by id and list, all on RoomViewModel.
 */
using Kernel.Domain.DTO.Configuration.Rooms;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IRoomService
    {
        Task Create(RoomViewModel model);
        Task Delete(int id_room);
        Task<List<RoomViewModel>> List();
        Task Update(RoomViewModel model);
    }
}
