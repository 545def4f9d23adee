/*
 * Creates, lists, updates and removes rooms, each with a department id and a code, through the
 * shared DbContextKernel. Names are stored upper-cased and, on create, must be unique regardless
 * of case. A missing id on update or delete throws KernelNotFoundException.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Rooms;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class RoomService : IRoomService
    {
        private readonly DbContextKernel _context;
        public RoomService(DbContextKernel context)
        {
            _context = context;
        }
        public async Task Create(RoomViewModel model)
        {
            // Uniqueness is checked on the name alone; code and department are not compared, so
            // two rooms may share a code.
            if (await _context.Rooms.AnyAsync(s => s.name.ToUpper() == model.name.ToUpper()))
            {
                throw new KernelConflictException();
            }
            try
            {
                var result = new Room
                {
                    id_departament = model.id_departament,
                    name = model.name.ToUpper(),
                    code = model.code
                };
                _context.Rooms.Add(result);
                await _context.SaveChangesAsync();
            }
            catch(Exception e)
            {
                throw e;
            }
            
        }

        public async Task Delete(int id_room)
        {
            // The room is removed only once the row is found; otherwise KernelNotFoundException is
            // thrown.
            var result = await _context.Rooms.Where(x => x.id_room == id_room).FirstOrDefaultAsync();
            if (result == null)
            {
                throw new KernelNotFoundException();
            }
            _context.Rooms.Remove(result);
            await _context.SaveChangesAsync();
        }

        public async Task<List<RoomViewModel>> List()
        {
            // Returns every room as stored, with no filter or ordering.
            return await _context.Rooms.Select(s => new RoomViewModel
            {
                id_room = s.id_room,
                name = s.name,
                id_departament = s.id_departament,
                code = s.code
            }).ToListAsync();
        }

        public async Task Update(RoomViewModel model)
        {
            // The room is found by model.id_room. Department, name and code are all overwritten
            // from the model, with the name upper-cased as in Create.
            var result = await _context.Rooms.Where(s => s.id_room == model.id_room).FirstOrDefaultAsync();
            if (result == null)
            {
                throw new KernelNotFoundException();
            }
            result.id_departament = model.id_departament;
            result.name = model.name.ToUpper();
            result.code = model.code;
            await _context.SaveChangesAsync();
        }
    }
}
