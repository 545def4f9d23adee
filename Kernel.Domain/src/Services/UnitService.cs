/*
 * Lists, creates, updates and deletes units of measure through the injected Entity Framework Core
 * context, mapping entities to view models when reading. Create rejects a name that already
 * exists, ignoring case, by throwing a conflict exception before anything is added. Update and
 * Delete first load the row by id and throw a not-found exception when it is absent. Each write
 * ends with one SaveChangesAsync call on the shared context.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Units;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class UnitService : IUnitService
    {
        /// <summary>
        /// The context comes from the constructor and is kept for the service's lifetime; nothing
        /// here disposes it.
        /// </summary>
        private readonly DbContextKernel _context;
        public UnitService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// Lista las unidades de medida
        /// </summary>
        /// <returns></returns>
        public async Task<List<UnitViewModel>> List()
        {
            // The projection runs in the database, so only the three mapped columns are read; no
            // ordering is applied, so row order is whatever the database returns.
            var result = await _context.Units.Select(u => new UnitViewModel
            {
                id_unit = u.id_unit,
                abbreviation = u.abbreviation,
                unit = u.unit
            }).ToListAsync();

            return result;
        }

        /// <summary>
        /// Crea una nueva unidad de medida.
        /// </summary>
        /// <param name="model"></param>
        public async Task<ResultCreateUnitViewModel> Create(CreateViewModel model)
        {
            // The name is lowercased only for the duplicate check, on both sides; the stored value
            // keeps the caller's casing.
            var unitname = model.unit.ToLower();
            var validatename = await _context.Units.AnyAsync(u => u.unit.ToLower() == unitname);
            // A match stops creation before any entity is added, so no pending insert is left on
            // the context.
            if (validatename == true)
            {
                throw new KernelConflictException();
            }

            try
            {
                var newUnit = new Unit
                {
                    unit = model.unit,
                    abbreviation = model.abbreviation
                };
                _context.Units.Add(newUnit);
                await _context.SaveChangesAsync();
                // The key assigned to the new row on save is read back from the tracked entity and
                // returned to the caller.
                return new ResultCreateUnitViewModel
                {
                    id_unit = newUnit.id_unit
                };
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Actualiza la unidad de medida seleccionado
        /// </summary>
        /// <param name="model"></param>
        public async Task Update(UpdateViewModel model)
        {
            // FirstOrDefaultAsync yields null instead of throwing when no row has this id, and the
            // check below turns that into a not-found exception.
            Unit updateUnit = await _context.Units.FirstOrDefaultAsync(u => u.id_unit == model.id_unit);
            if (updateUnit is null)
            {
                throw new KernelNotFoundException();
            }

            // Both fields are overwritten from the model as given; the entity is tracked from the
            // query above, so SaveChangesAsync writes the changes without an explicit Update call.
            updateUnit.unit = model.unit;
            updateUnit.abbreviation = model.abbreviation;
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Borrar la unidad de medida seleccionado
        /// </summary>
        /// <param name="id_unit"></param>
        public async Task Delete(int id_unit)
        {
            Unit delUnit = await _context.Units.FirstOrDefaultAsync(u => u.id_unit == id_unit);
            if (delUnit is null)
            {
                throw new KernelNotFoundException();
            }

            // Remove only marks the tracked entity as deleted; the row is deleted when
            // SaveChangesAsync runs.
            _context.Units.Remove(delUnit);
            await _context.SaveChangesAsync();

        }
    }
}
