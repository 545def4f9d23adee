/*
 * Manages specimen provenance rows, each holding a name and an abbreviation that are stored
 * uppercased. Create and Update reject input whose name or abbreviation matches another row,
 * ignoring case. Update also refuses a request that changes neither field. List returns rows as
 * SpecimenProvenancesViewModel, and Delete removes a row by id. All methods share the injected
 * DbContextKernel and save once at the end.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.SpecimenProvenances;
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
    public class SpecimenProvenancesService : ISpecimenProvenanceService
    {
        private readonly DbContextKernel _context;

        public SpecimenProvenancesService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(CreateViewModel model)
        {
            // Either field alone is enough to cause a conflict. With "SANGRE"/"SG" stored, a new
            // "Suero"/"sg" is rejected because its abbreviation uppercases to "SG".
            if (await _context.SpecimenProvenances.AnyAsync(sp => sp.name.ToUpper().Equals(model.name.ToUpper()) || sp.abbreviation.ToUpper().Equals(model.abbreviation.ToUpper())))
            {
                throw new KernelConflictException("Ya existe una procedencia con los datos que intentas guardar.");
            }

            try
            {
                // Both values are uppercased before storing, so the stored data has the same form
                // the comparisons produce.
                var specimenProvenance = new SpecimenProvenance
                {
                    name = model.name.ToUpper(),
                    abbreviation = model.abbreviation.ToUpper()
                };

                _context.SpecimenProvenances.Add(specimenProvenance);
                await _context.SaveChangesAsync();

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task Delete(int id_specimen_provenance)
        {
            // An unknown id raises KernelNotFoundException rather than being silently ignored.
            var specimenProvenances = await _context.SpecimenProvenances.Where(sp => sp.id_specimen_provenance == id_specimen_provenance).FirstOrDefaultAsync();

            if (specimenProvenances == null)
            {
                throw new KernelNotFoundException();
            }

            _context.SpecimenProvenances.Remove(specimenProvenances);
            await _context.SaveChangesAsync();
        }

        public async Task<List<SpecimenProvenancesViewModel>> List()
        {
            // Maps every row, with no filter or ordering.
            return await _context.SpecimenProvenances.Select(sp => new SpecimenProvenancesViewModel
            {
                id_specimen_provenance = sp.id_specimen_provenance,
                name = sp.name,
                abbreviation = sp.abbreviation
            }).ToListAsync();
        }

        public async Task Update(UpdateViewModel model)
        {
            var specimenProvenances = await _context.SpecimenProvenances.Where(sp => sp.id_specimen_provenance == model.id_specimen_provenance).FirstOrDefaultAsync();
            if (specimenProvenances == null)
            {
                throw new KernelNotFoundException();
            }

            // The comparison ignores case, so sending "sangre"/"sg" for a stored "SANGRE"/"SG"
            // counts as no change and raises a conflict. Changing just one of the two fields
            // passes this check.
            if (specimenProvenances.name.ToUpper().Equals(model.name.ToUpper()) && specimenProvenances.abbreviation.ToUpper().Equals(model.abbreviation.ToUpper()))
            {
                throw new KernelConflictException("No has realizado ningún cambio.");
            }

            // The row itself is excluded by id, so keeping the current abbreviation while changing
            // the name does not collide with itself. Any other row that shares either value does.
            if (await _context.SpecimenProvenances.AnyAsync(sp => sp.id_specimen_provenance != model.id_specimen_provenance && (sp.name.ToUpper().Equals(model.name.ToUpper()) || sp.abbreviation.ToUpper().Equals(model.abbreviation.ToUpper()))))
            {
                throw new KernelConflictException("Ya existe una procedencia con los datos que intentas guardar.");
            }
            specimenProvenances.name = model.name.ToUpper();
            specimenProvenances.abbreviation = model.abbreviation.ToUpper();
            await _context.SaveChangesAsync();

        }
    }
}
