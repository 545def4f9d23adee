/*
 * Manages rack records through an Entity Framework context and reports each rack's current
 * occupancy. Create, Update, Delete and List work on the Racks table alone. The two lookup methods
 * also read RackAvailables, where a row with no end_time marks the rack as in use, and Trackings,
 * which hold the nims placed during that use. FinishRack closes that open row, so the lookups then
 * report the rack as available again. Every write goes through the one injected context and is
 * committed by its SaveChangesAsync call.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Racks;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public class RackService : IRackService
    {
        /// <summary>
        /// All methods share this context. Entities loaded through it are tracked, so Update only
        /// sets properties and then saves.
        /// </summary>
        private readonly DbContextKernel _context;

        public RackService(DbContextKernel context)
        {
            _context = context;
        }
        /// <summary>
        /// Método para registrar un register en la base de datos.
        /// </summary>
        /// <exception cref="KernelConflictException"></exception>
        public async Task  Create(RackViewModel model)
        {
            // Names are compared in upper case, so "rack a" conflicts with an existing "RACK A".
            // The conflict is raised before anything is added.
            if (await _context.Racks.AnyAsync(s => s.name.ToUpper() == model.name.ToUpper()))
            {
                throw new KernelConflictException();
            }

            try
            {
                // The name is stored upper-cased, while code and slots are kept as given.
                var register = new Rack()
                {
                    name = model.name.ToUpper(),
                    code = model.code,
                    slots = model.slots,
                };

                _context.Racks.Add(register);
                // Add only stages the row, and nothing reaches the database until this call.
                await _context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Método para eliminar un register en la base de datos.
        /// </summary>
        /// <exception cref="KernelNotFoundException"></exception>
        public async Task Delete(int id_rack)
        {
            // A missing id raises not-found instead of doing nothing.
            var register = await _context.Racks.Where(s => s.id_rack == id_rack).FirstOrDefaultAsync();
            if (register == null)
            {
                throw new KernelNotFoundException();
            }
            _context.Racks.Remove(register);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Método para listar al total de racks en la base de datos.
        /// </summary>
        public async Task<List<RackViewModel>> List( )
        {
            // The projection runs inside the query, so only these four columns are read.
            // Availability, process fields and nims keep their defaults in the listed items.
            return await _context.Racks.Select(s => new RackViewModel
            {
                id_rack = s.id_rack,
                name = s.name,
                code = s.code,
                slots = s.slots
            }).ToListAsync();
        }
        /// <summary>
        /// Método para editar un register en la base de datos.
        /// </summary>
        /// <exception cref="KernelNotFoundException"></exception>
        public async Task Update(RackViewModel model)
        {
            var register = await _context.Racks.Where(s => s.id_rack == model.id_rack).FirstOrDefaultAsync();
            if (register == null)
            {
                throw new KernelNotFoundException();
            }
            // The name is upper-cased as in Create, and code and slots are copied unchanged.
            register.name = model.name.ToUpper();
            register.code = model.code;
            register.slots = model.slots;

            await _context.SaveChangesAsync();
        }
        /// <summary>
        /// Método para obtener un rack por Id_rack.
        /// </summary>
        /// <exception cref="KernelNotFoundException"></exception>
        public async Task<RackViewModel> GetRackFromId(int id_rack)
        {
            var gradilla = await _context.Racks.Where(x => x.id_rack == id_rack).FirstOrDefaultAsync();

            if (gradilla == null)
            {
                throw new KernelNotFoundException();
            }

            // An open use is a RackAvailables row for this rack whose end_time is still null. If
            // there is none, the rack is free.
            var validacion = await _context.RackAvailables.Where(x => x.id_rack == gradilla.id_rack).Where(x=> x.end_time ==null).FirstOrDefaultAsync();

            var nims = new List<string>();

            if(validacion != null)
            {
                // ToList runs the query here, so the grouping below is done in memory.
                var trackings = _context.Trackings.Where(x => x.id_rack_available == validacion.id_rack_available)
                    .OrderByDescending(x => x.id_tracking).ToList();
                // In-memory GroupBy keeps groups in order of first appearance. With trackings
                // sorted newest first, the first group is the process of the latest tracking. For
                // example, ids 9 (process 3), 8 (process 3) and 7 (process 2) give the process 3
                // group with ids 9 and 8.
                var grupos = trackings.GroupBy(x => x.id_process).First();

                foreach (var item in grupos)
                {
                    // The nims therefore come out newest first.
                    nims.Add(item.nim);
                }
            }
           
            // A free rack comes back with available set to true, every process field set to 0 and
            // an empty nims list.
            return new RackViewModel
            {
                id_rack = gradilla.id_rack,
                code = gradilla.code,
                name = gradilla.name,
                available = validacion == null ? true : false,
                slots = gradilla.slots,
                actual_id_process = validacion == null ? 0 : validacion.actual_id_process,
                actual_position_process = validacion == null ? 0 : validacion.actual_position_process,
                next_id_process = validacion == null ? 0 : (validacion.next_position_process == null ? 0 : validacion.next_id_process.Value),
                next_position_process = validacion == null ? 0 : (validacion.next_position_process == null ? 0 : validacion.next_position_process.Value),
                nims = nims
            };
        }
        public async Task<RackViewModel> GetRackFromCode(string code)
        {
            // This is the same lookup as GetRackFromId, keyed by code instead of id. The first
            // matching rack is taken if several share a code.
            var gradilla = await _context.Racks.Where(x => x.code == code).FirstOrDefaultAsync();

            if (gradilla == null)
            {
                throw new KernelNotFoundException();
            }

            var validacion = await _context.RackAvailables.Where(x => x.id_rack == gradilla.id_rack).Where(x => x.end_time == null).FirstOrDefaultAsync();

            var nims = new List<string>();
            if (validacion != null)
            {
                var trackings = _context.Trackings.Where(x => x.id_rack_available == validacion.id_rack_available)
                    .OrderByDescending(x => x.id_tracking).ToList();
                var grupos = trackings.GroupBy(x => x.id_process).First();

                foreach (var item in grupos)
                {
                    nims.Add(item.nim);
                }
            }

            return new RackViewModel
            {
                id_rack = gradilla.id_rack,
                code = gradilla.code,
                name = gradilla.name,
                available = validacion == null ? true : false,
                slots = gradilla.slots,
                actual_id_process = validacion == null ? 0 :validacion.actual_id_process,
                actual_position_process = validacion == null ? 0 : validacion.actual_position_process,
                next_id_process = validacion == null ? 0 : (validacion.next_position_process == null ? 0 : validacion.next_id_process.Value),
                next_position_process = validacion == null ? 0 : (validacion.next_position_process == null ? 0 : validacion.next_position_process.Value),
                nims = nims
            };
        }
        /// <summary>
        /// Método para finalizar el proceso de una gradilla.
        /// </summary>
        public async Task FinishRack(int id_previous_rack)
        {
            // This finds the rack's open use. If there is none, the call returns without error or
            // change.
            var previous = await _context.RackAvailables.Where(x => x.id_rack == id_previous_rack).Where(x => x.end_time == null).FirstOrDefaultAsync();
            if(previous != null)
            {
                // Stamping end_time with local time closes the use, so both lookups then report
                // the rack as available.
                previous.end_time = DateTime.Now;
                await _context.SaveChangesAsync();
            }
        }
    }
}
