using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Areas;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class AreaService : IAreaService
    {
        private readonly DbContextKernel _context;

        /// <summary>Class builder, uses dependency injection</summary>  
        /// <param name="context"> Atributo that connects to the database </param> 
        /// <remarks>This constructor uses dependency injection </remarks>       
        public AreaService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>Insert an Area</summary>      
        /// <param name="model"> DTO with the Area to insert </param>
        public async Task Create(AreaViewModel model) 
        {
            // Names are compared and stored upper-cased, so "Sales" and "SALES" count as
            // duplicates. A null model.name throws before any query runs.
            if (await _context.Areas.AnyAsync(s => s.name.ToUpper() == model.name.ToUpper()))
            {
                throw new KernelConflictException();
            }

            try
            {
                // The name is saved upper-cased, keeping every stored name in the form the
                // duplicate check compares against.
                Area area = new Area
                {
                    name = model.name.ToUpper(),
                    id_external = model.id_external,
                };

                _context.Areas.Add(area);
                await _context.SaveChangesAsync();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>Delete an Area</summary>      
        /// <param name="id_area"> Int that is the Area's internal ID </param>
        public async Task Delete(int id_area)
        {
            // A missing id raises KernelNotFoundException rather than returning quietly, so
            // callers can tell "absent" from "deleted".
            var area = await _context.Areas.Where(s => s.id_area == id_area).FirstOrDefaultAsync();
            if (area == null)
            {
                throw new KernelNotFoundException();
            }
            _context.Areas.Remove(area);
            await _context.SaveChangesAsync();
        }

        /// <summary>Show list of Areas</summary>     
        public async Task<List<AreaViewModel>> List() {
            // Rows are projected straight into the view model, so only these three columns are
            // read and no entities are tracked.
            var list = await _context.Areas.Select(s => new AreaViewModel
            {
                id_area = s.id_area,
                name = s.name,
                id_external = s.id_external,
            }).ToListAsync();
            return list;
        }

        /// <summary>Update an Area</summary>      
        /// <param name="model"> DTO with the Area fields to edit </param>
        public async Task Update(AreaViewModel model)
        {
            // Unlike Create, this path runs no duplicate-name check before the rename is saved.
            var area = await _context.Areas.Where(s => s.id_area == model.id_area).FirstOrDefaultAsync();
            if (area == null)
            {
                throw new KernelNotFoundException();
            }
            // The same upper-casing as Create, so renamed areas match the stored form.
            area.name = model.name.ToUpper();
            area.id_external = model.id_external;

            await _context.SaveChangesAsync();
        }
    }
}
