/*
 * Keeps the norm catalogue in CatNoms. Create stores name and description upper-cased and rejects
 * a name that already exists when case is ignored. Update upper-cases the new values and throws
 * KernelNotFoundException for an unknown id, and Delete does the same. List upper-cases again on
 * read, so callers always see upper-case text.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Micro.CatNom;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services.Micro
{
    public class CatNomService : ICatNomService
    {
        private readonly DbContextKernel _context;

        public CatNomService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(CreateViewModel model)
        {
            // The match ignores case, so "nom-1" and "NOM-1" are duplicates.
            var exist = await _context.CatNoms.AnyAsync(s => s.name.ToUpper() == model.name.ToUpper());
            if(exist)
            {
                throw new KernelConflictException();
            }
            try
            {
                CatNom nom = new CatNom()
                {
                    name = model.name.ToUpper(),
                    description = model.description.ToUpper(),
                    estatus = model.estatus
                };
                _context.CatNoms.Add(nom);
                await _context.SaveChangesAsync();
            }
            catch (Exception err)
            {

                throw err;
            }
        }

        public async Task<List<ListModel>> List()
        {
            var lista = await _context.CatNoms.Select(s => new ListModel()
            {
                id_mic_nom = s.id_mic_nom,
                name = s.name.ToUpper(),
                description = s.description.ToUpper(),
                estatus = s.estatus
            }).ToListAsync();
            return lista;
        }

        public async Task Update(UpdateViewModel model)
        {
            var editar = await _context.CatNoms.Where(s => s.id_mic_nom == model.id_mic_nom).FirstOrDefaultAsync();
            if(editar == null)
            {
                throw new KernelNotFoundException("No se encontro la norma");
            }
            // Only name and description change here. estatus keeps its stored value.
            editar.name = model.name.ToUpper();
            editar.description = model.description.ToUpper();
            await _context.SaveChangesAsync();
        }

        public async Task Delete(int id_mic_nom)
        {
            // A missing id throws before anything is removed.
            var eliminar = await _context.CatNoms.Where(s => s.id_mic_nom == id_mic_nom).FirstOrDefaultAsync();
            if(eliminar == null)
            {
                throw new KernelNotFoundException();
            }
            _context.CatNoms.Remove(eliminar);
            await _context.SaveChangesAsync();
        }
    }
}
