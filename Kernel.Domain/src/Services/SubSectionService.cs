/*
 * Manages sub-section records through the EF Core context: creating, updating and deleting them,
 * listing all of them, and listing those that belong to one section. Create and Update first
 * confirm that the parent section exists, then reject a name or abbreviation that matches another
 * sub-section regardless of case, and store both values upper-cased. Failures are raised as
 * KernelNotFoundException or KernelConflictException rather than returned. Each write ends with a
 * single SaveChangesAsync call.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.SubSection;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public class SubSectionService : ISubSectionService
    {
        private readonly DbContextKernel _context;

        public SubSectionService(DbContextKernel context)
        {
            _context = context;
        }

          public async Task Create(CreateViewModel model)
        {
            Section section = await _context.Sections.Where(s => s.id_section == model.id_section).FirstOrDefaultAsync();

            if(section == null)
                throw new KernelNotFoundException();

            // The abbreviation is upper-cased once here so the duplicate query compares normalised
            // values; a null abbreviation never counts as a clash, because rows are only matched
            // on abbreviation when theirs is non-null and equal.
            string? abbreviation = model.abbreviation != null ? model.abbreviation.ToUpper() : null;

            // A clash on either field is enough: if "LAB" already exists as a name, both "lab" as
            // a name and "Lab" as an abbreviation are rejected.
            Boolean exists = await _context.SubSections.Where(s => s.name.ToUpper() == model.name.ToUpper() || (s.abbreviation != null && s.abbreviation.ToUpper() == abbreviation)).AnyAsync();

            if(exists)
                throw new KernelConflictException();

            SubSection subSection = new SubSection()
            {
                id_section = section.id_section,
                name = model.name.ToUpper(),
                abbreviation = model.abbreviation != null ? model.abbreviation.ToUpper() : null
            };

            _context.SubSections.Add(subSection);
            await _context.SaveChangesAsync();
        }

        public async Task Delete(int id_subsection)
        {
            SubSection? subSection = await _context.SubSections.Where(s => s.id_subsection == id_subsection).FirstOrDefaultAsync();

            if (subSection == null)
                throw new KernelNotFoundException();

            _context.SubSections.Remove(subSection);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// The section name comes from the navigation property, which the query turns into a join
        /// rather than a separate load.
        /// </summary>
        public async Task<List<SubSectionViewModel>> List()
        {
            List<SubSectionViewModel> subSections = await _context.SubSections.Select(s => new SubSectionViewModel()
            {
                id_subsection = s.id_subsection,
                id_section = s.id_section,
                section = s.section.name,
                name = s.name,
                abbreviation = s.abbreviation
            }).ToListAsync();

            return subSections;
        }

        /// <summary>
        /// There is no check that the section exists, so an unknown id gives an empty list, not an
        /// exception.
        /// </summary>
        public async Task<List<SubSectionToViewModel>> GetRelationSubsection(int id_section)
        {
            var relationSubsection = await _context.SubSections.Where(ss => ss.id_section == id_section)
                .Select(ss => new SubSectionToViewModel()
                {
                    id_subsection = ss.id_subsection,
                    name = ss.name,
                }).ToListAsync();

            return relationSubsection;
        }

        public async Task Update(UpdateViewModel model)
        {
            Section section = await _context.Sections.Where(s => s.id_section == model.id_section).FirstOrDefaultAsync();

            if (section == null)
                throw new KernelNotFoundException();

            string? abbreviation = model.abbreviation != null ? model.abbreviation.ToUpper() : null;

            // The row being edited is excluded so it can keep its own name or abbreviation. This
            // check runs before the sub-section is loaded, so a missing id whose name clashes
            // raises a conflict rather than not-found.
            Boolean exists = await _context.SubSections.Where(s => s.id_subsection != model.id_subsection && (s.name.ToUpper() == model.name.ToUpper() || (s.abbreviation != null && s.abbreviation.ToUpper() == abbreviation))).AnyAsync();

            if (exists)
                throw new KernelConflictException();

            SubSection subSection = await _context.SubSections.Where(s => s.id_subsection == model.id_subsection).FirstOrDefaultAsync();

            if(subSection == null)
                throw new KernelNotFoundException();

            subSection.id_section = section.id_section;
            subSection.name = model.name.ToUpper();
            subSection.abbreviation = model.abbreviation != null ? model.abbreviation.ToUpper() : null;
            // The entity was loaded by a tracking query, so changing its properties is enough for
            // SaveChangesAsync to write them.
            await _context.SaveChangesAsync();
        }
    }
}
