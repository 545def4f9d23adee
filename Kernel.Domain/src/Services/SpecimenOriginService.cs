/*
 * Lists, creates, updates and deletes specimen origin records. Each record ties a name and
 * abbreviation to a specimen, a provenance, a transport type and a preparation transport type
 * through their ids. List flattens the related rows into display names on SpecimenOriginViewModel.
 * Create and Update share one rule, that names are unique regardless of letter case, while
 * abbreviations are stored and overwritten with no uniqueness test. Every method works on the
 * injected DbContextKernel and saves with one SaveChangesAsync call.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.SpecimenOrigins;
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
    public class SpecimenOriginService : ISpecimenOriginService
    {
        private readonly DbContextKernel _context;

        public SpecimenOriginService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task<List<SpecimenOriginViewModel>> List()
        {
            // Names of related rows are read through navigation properties inside the projection.
            // Only the preparation transport type is checked for null, so that link may be absent,
            // and its name then comes back null.
            return await _context.SpecimenOrigins.Select(so => new SpecimenOriginViewModel
            {
                id_specimen_origin = so.id_specimen_origin,
                id_specimen = so.id_specimen,
                id_specimen_provenance = so.id_specimen_provenance,
                id_type_transport = so.id_type_transport,
                id_preparation_type_transport = so.id_preparation_type_transport,
                name = so.name,
                abbreviation = so.abbreviation,
                name_especimen = so.Specimen.name,
                name_specimen_provenances = so.SpecimenProvenance.name,
                name_type_transport = so.TypeTransport.name,
                name_preparation_type_transport = so.PreparationTypeTransport == null ? null : so.PreparationTypeTransport.name 
            }).ToListAsync();
        }

        public async Task<SpecimenOriginViewModel> Create(CreateViewModel model)
        {
            var name = model.name.ToLower();

            // Only the name is compared, lowercased on both sides. Two origins may share an
            // abbreviation or the same combination of related ids.
            if(await _context.SpecimenOrigins.AnyAsync(so => so.name.ToLower() == name))
            {
                throw new KernelConflictException();
            }

            try
            {
                var newSpecimenOrigin = new Entities.Configuration.SpecimenOrigin
                {
                    id_specimen = model.id_specimen,
                    id_specimen_provenance = model.id_specimen_provenance,
                    id_type_transport = model.id_type_transport,
                    id_preparation_type_transport = model.id_preparation_type_transport,
                    name = model.name,
                    abbreviation = model.abbreviation,
                };

                _context.SpecimenOrigins.Add(newSpecimenOrigin);
                await _context.SaveChangesAsync();

                // Only the generated id is returned; the other view model fields keep their
                // defaults.
                return new SpecimenOriginViewModel
                {
                    id_specimen_origin = newSpecimenOrigin.id_specimen_origin,
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task Update(UpdateViewModel model)
        {
            var specimen_origin = await _context.SpecimenOrigins.FirstOrDefaultAsync(so => so.id_specimen_origin == model.id_specimen_origin);

            if(specimen_origin is null)
            {
                throw new KernelNotFoundException();
            }

            var name = model.name.ToLower();
            // This finds any origin with the same lowercased name. If that origin is the row being
            // updated, the save goes ahead, so a case-only rename such as "Urine" to "urine" is
            // accepted.
            var existingSpecimenOrigin = await _context.SpecimenOrigins.FirstOrDefaultAsync(so => so.name.ToLower() == name);

            if(existingSpecimenOrigin is not null && existingSpecimenOrigin.id_specimen_origin != specimen_origin.id_specimen_origin)
            {
                throw new KernelConflictException();
            }

            // Every editable field is overwritten from the model, including the preparation
            // transport id. A caller must therefore send the full record, not just the fields that
            // change.
            specimen_origin.id_specimen = model.id_specimen;
            specimen_origin.id_specimen_provenance = model.id_specimen_provenance;
            specimen_origin.id_type_transport = model.id_type_transport;
            specimen_origin.id_preparation_type_transport = model.id_preparation_type_transport;
            specimen_origin.name = model.name;
            specimen_origin.abbreviation = model.abbreviation;
            await _context.SaveChangesAsync();
        }

        public async Task Delete(int id_specimen_origin)
        {
            // The row is looked up by id first, so an unknown id surfaces as
            // KernelNotFoundException instead of an error inside the save.
            var specimen_origin_exist = await _context.SpecimenOrigins.FirstOrDefaultAsync(so => so.id_specimen_origin == id_specimen_origin);

            if(specimen_origin_exist is null)
            {
                throw new KernelNotFoundException();
            }

            _context.SpecimenOrigins.Remove(specimen_origin_exist);
            await _context.SaveChangesAsync();
        }
    }
}
