/*
 * Lists, creates, renames and deletes Specialty rows through the injected DbContextKernel, and
 * maps entities to SpecialtyViewModel for callers. Create and Update both compare names in lower
 * case before writing, so two specialties that differ only in letter case count as duplicates.
 * Each write ends with its own SaveChangesAsync call.
 */
using Kernel.Domain.DTO.Configuration.Specialties;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Kernel.Data;


namespace Kernel.Domain.Services
{
    public class SpecialtyService : ISpecialtyService
    {
        private readonly DbContextKernel _context;

        public SpecialtyService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// The projection runs inside the query, so only id and name are read. No ordering is
        /// applied, so rows come back in whatever order the database returns them.
        /// </summary>
        public async Task<List<SpecialtyViewModel>> List()
        {
            return await this._context.Specialty
                .Select(x => new SpecialtyViewModel
                {
                    id_specialty = x.id_specialty,
                    name = x.name
                }).ToListAsync();
        }

        public async Task<SpecialtyViewModel> Create(CreateViewModel model)
        {
            var name = model.name.ToLower();
            // The duplicate check ignores case. With "Cardiology" already stored, a request for
            // "CARDIOLOGY" lowercases to the same value and raises a conflict before anything is
            // added.
            if(await _context.Specialty.AnyAsync(x => x.name.ToLower() == name))
            {
                throw new KernelConflictException();
            }
            try
            {
                var newSpeciality = new Entities.Configuration.Specialty
                {
                    name = model.name
                };

                _context.Specialty.Add(newSpeciality);
                await _context.SaveChangesAsync();

                // SaveChangesAsync fills in the id on the tracked entity. The returned model
                // carries only that id, and name stays unset.
                return new SpecialtyViewModel
                {
                    id_specialty = newSpeciality.id_specialty,
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task Update(UpdateViewModel model)
        {
            var speciality = await _context.Specialty.FirstOrDefaultAsync(x => x.id_specialty == model.id_specialty);
            if(speciality is null)
            {
                throw new KernelNotFoundException();
            }

            var name = model.name.ToLower();

            // A match on the row being edited is allowed, so renaming "cardiology" to "Cardiology"
            // goes through. Only a different row with the same lowercased name causes a conflict.
            var existingSpeciality = await _context.Specialty.FirstOrDefaultAsync(x => x.name.ToLower() == name);
            if(existingSpeciality is not null && existingSpeciality.id_specialty != speciality.id_specialty)
            {
                throw new KernelConflictException();
            }

            // The tracked entity is changed in place, so SaveChangesAsync stores the name exactly
            // as given, not lowercased.
            speciality.name = model.name;
            await _context.SaveChangesAsync();
        }


        public async Task Delete(int id_specialty)
        {
            var specialty_exist = await _context.Specialty.FirstOrDefaultAsync(x => x.id_specialty == id_specialty);

            if(specialty_exist is null)
            {
                throw new KernelNotFoundException();
            }

            _context.Specialty.Remove(specialty_exist);
            await _context.SaveChangesAsync();

        }

    }
}
