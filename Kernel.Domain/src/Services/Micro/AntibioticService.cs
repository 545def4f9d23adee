/*
 * Keeps the antibiotic catalogue through the injected EF Core context. Create and Update reject a
 * name that matches another row when case is ignored, throwing KernelConflictException. Update and
 * Delete throw KernelNotFoundException when the id has no row. List projects every row into a view
 * model. Each write ends in one SaveChangesAsync, so each call persists its own change.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Micro.Antibiotics;
using Kernel.Domain.DTO.Configuration.Micro.Bacteriums;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services.Micro
{
    public class AntibioticService : IAntibioticService
    {
        private readonly DbContextKernel _context;

        public AntibioticService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(AntibioticViewModel model)
        {
            // Both sides are upper-cased, so "Penicilina" and "PENICILINA" count as the same name.
            // The name is kept in the caller's casing when it is stored.
            var exist = await _context.Antibiotics.AnyAsync(s => s.antibiotic.ToUpper() == model.antibiotic.ToUpper());
            if(exist)
            {
                throw new KernelConflictException("Ya existe un antibiotico con este nombre");
            }
            try
            {
                // The group id is always set to 17 here, whatever id_mic_antibiotic_group the
                // model carries.
                Antibiotic antibiotic = new Antibiotic()
                {
                    antibiotic = model.antibiotic,
                    id_mic_antibiotic_group = 17
                };
                _context.Antibiotics.Add(antibiotic);
                await _context.SaveChangesAsync();
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        public async Task Delete(int id_antibiotic)
        {
            var eliminar = await _context.Antibiotics.Where(s=> s.id_mic_antibiotic == id_antibiotic).FirstOrDefaultAsync();
            if(eliminar == null)
            {
                throw new KernelNotFoundException();
            }
            _context.Antibiotics.Remove(eliminar);
            await _context.SaveChangesAsync();
        }

        public async Task<List<AntibioticViewModel>> List()
        {
            // A null group id on the row stays null in the view model. Otherwise the value is
            // copied as an int.
            var lista = await _context.Antibiotics.Select(s => new AntibioticViewModel()
            {
                id_mic_antibiotic = s.id_mic_antibiotic,
                antibiotic = s.antibiotic,
                id_mic_antibiotic_group = s.id_mic_antibiotic_group == null ? null : (int)s.id_mic_antibiotic_group
            }).ToListAsync();
            return lista;
        }

        public async Task Update(AntibioticViewModel model)
        {
            // The lookup comes first, so an unknown id reports not-found even when the name would
            // also clash.
            var editar = await _context.Antibiotics.Where(s=> s.id_mic_antibiotic == model.id_mic_antibiotic).FirstOrDefaultAsync();
            if(editar == null)
            {
                throw new KernelNotFoundException();
            }
            // Leaving out the record's own id lets an update keep its name or change only its
            // casing without a conflict.
            var exist = await _context.Antibiotics.AnyAsync(s => s.id_mic_antibiotic != model.id_mic_antibiotic && s.antibiotic.ToUpper() == model.antibiotic.ToUpper());
            if(exist)
            {
                throw new KernelConflictException("Ya existe un antibiotico con este nombre");
            }
            // Only the name is written. The group id in the model is not applied on update.
            editar.antibiotic = model.antibiotic;
            await _context.SaveChangesAsync();
        }
    }
}
