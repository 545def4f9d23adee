/*
 * Manages specimen type rows with an uppercased name and abbreviation, following the same rules as
 * the provenance service. No other row may share either value, ignoring case, and an update that
 * changes neither value is refused as a conflict. Not-found cases here carry a message in the
 * exception. Each write ends with one SaveChangesAsync on the injected DbContextKernel.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Specimen;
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
    public class SpecimenService : ISpecimenService
    {
        private readonly DbContextKernel _context;

        public SpecimenService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(CreateViewModel model)
        {
            // A match on the name or on the abbreviation, in any letter case, blocks the insert
            // before anything is tracked.
            if (await _context.Specimens.AnyAsync(s => s.name.ToUpper().Equals(model.name.ToUpper()) || s.abbreviation.ToUpper().Equals(model.abbreviation.ToUpper())))
            {
                throw new KernelConflictException("Ya existe un tipo de especímen con los datos que intentas guardar.");
            }

            try
            {
                // Both values are stored uppercased. The id is generated on save, and nothing is
                // returned to the caller.
                var specimen = new Entities.Configuration.Specimen
                {
                    name = model.name.ToUpper(),
                    abbreviation = model.abbreviation.ToUpper(),
                };

                _context.Specimens.Add(specimen);
                await _context.SaveChangesAsync();

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task Delete(int id_specimen)
        {
            // The specimen is looked up by id first, so a missing one reports
            // KernelNotFoundException with a message instead of failing inside SaveChangesAsync.
            var specimen = await _context.Specimens.Where(s => s.id_specimen == id_specimen).FirstOrDefaultAsync();

            if (specimen == null)
            {
                throw new KernelNotFoundException("No se ha seleccionado ningún tipo de especímen");
            }

            _context.Specimens.Remove(specimen);
            await _context.SaveChangesAsync();
        }

        public async Task<List<SpecimenViewModel>> List()
        {
            // Maps all rows, with no filter or ordering.
            return await _context.Specimens.Select(s => new SpecimenViewModel
            {
                id_specimen = s.id_specimen,
                name = s.name,
                abbreviation = s.abbreviation
            }).ToListAsync();
        }

        public async Task Update(UpdateViewModel model)
        {
            var specimen = await _context.Specimens.Where(s => s.id_specimen == model.id_specimen).FirstOrDefaultAsync();

            if (specimen == null)
            {
                throw new KernelNotFoundException("No se ha seleccionado ningún tipo de especímen");
            }

            // Unchanged input is detected ignoring case. A stored "ORINA"/"OR" with incoming
            // "orina"/"or" is rejected as making no change.
            if(specimen.name.ToUpper().Equals(model.name.ToUpper()) && specimen.abbreviation.ToUpper().Equals(model.abbreviation.ToUpper()))
            {
                throw new KernelConflictException("No has realizado ningún cambio.");
            }

            // Excluding the current id lets a record keep one of its own values while changing the
            // other. A clash with any other specimen on either field stops the update.
            if (await _context.Specimens.AnyAsync(s => s.id_specimen != model.id_specimen && (s.name.ToUpper().Equals(model.name.ToUpper()) || s.abbreviation.ToUpper().Equals(model.abbreviation.ToUpper()))))
            {
                throw new KernelConflictException("Ya existe un tipo de especímen con los datos que intentas guardar.");
            }
            specimen.name = model.name.ToUpper();
            specimen.abbreviation = model.abbreviation.ToUpper();
            await _context.SaveChangesAsync();

        }
    }
}
