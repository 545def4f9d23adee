/*
 * Maintains the material catalog: create, list, update and delete by id. Name, description and
 * abbreviation are stored uppercased on both create and update. Create refuses a name that already
 * exists ignoring case. Update and delete raise not found for an unknown id.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Materials;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class MaterialService : IMaterialService
    {
        private readonly DbContextKernel _context;

        public MaterialService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(CreateMaterialViewModel model)
        {
            // The comparison ignores case, so "Steel" conflicts with a stored "STEEL".
            if (await _context.Materials.AnyAsync(s => s.name.ToUpper().Equals(model.name.ToUpper())))
            {
                throw new KernelConflictException();
            }

            try
            {
                Material material = new Material
                {
                    name = model.name.ToUpper(),
                    description = model.description.ToUpper(),
                    abbreviation = model.abbreviation.ToUpper(),
                    habilitado = model.habilitado,
                };
                _context.Materials.Add(material);
                await _context.SaveChangesAsync();
            }
            catch (Exception err)
            {

                throw err;
            }
        }

        public async Task Delete(int id_material)
        {
            var material = await _context.Materials.Where(s => s.id_material == id_material).FirstOrDefaultAsync();

            if (material == null)
            {
                throw new KernelNotFoundException();
            }

            // Removes the row outright; an unknown id has already failed above with nothing
            // changed.
            _context.Materials.Remove(material);

            await _context.SaveChangesAsync();
        }

        public async Task<List<MaterialViewModel>> List()
        {
            // Returns every material, with no ordering and no filtering by habilitado.
            return await _context.Materials.Select(s => new MaterialViewModel
            {
                id_material = s.id_material,
                name = s.name,
                description = s.description,
                abbreviation = s.abbreviation,
                habilitado = s.habilitado
            }).ToListAsync();
        }

        /// <summary>
        /// Overwrites all four fields of the loaded row. Unlike Create, it runs no duplicate-name
        /// check.
        /// </summary>
        public async Task Update(MaterialViewModel model)
        {
            var material = await _context.Materials.Where(s => s.id_material == model.id_material).FirstOrDefaultAsync();
            if (material == null)
            {
                throw new KernelNotFoundException();
            }

            material.name = model.name.ToUpper();
            material.description = model.description.ToUpper();
            material.abbreviation = model.abbreviation.ToUpper();
            material.habilitado = model.habilitado;
            await _context.SaveChangesAsync();
        }
    }
}
