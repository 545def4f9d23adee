/*
 * Creates, lists, renames and deletes morphology records through one injected DbContextKernel, and
 * each operation ends with its own SaveChangesAsync. Create checks the name against existing
 * records, ignoring case, before it inserts. Update and Delete first load the record by id and
 * throw KernelNotFoundException when there is none, so a missing id changes nothing.
 */
using System;
using Kernel.Data;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.Micro.Morphologys;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Micro;

namespace Kernel.Domain.Services.Micro
{
    public class MorphologyService : IMorphologyService
    {
        private readonly DbContextKernel _context;
        public MorphologyService(DbContextKernel context)
        {
            _context = context;
        }
        public async Task Create(MorphologyViewModel model)
        {
            // Both names are uppercased before comparing, so "Bacilo" and "BACILO" conflict, and
            // the exception is thrown before any insert.
            if (await _context.Morphologys.AnyAsync(s => s.morphology.ToUpper() == model.morphology.ToUpper()))
            {
                throw new KernelConflictException("Ya existe una morfologia con este nombre");
            }
            try
            {
                Kernel.Entities.Configuration.Micro.Morphology morphology = new Kernel.Entities.Configuration.Micro.Morphology()
                {
                    morphology = model.morphology
                };

                _context.Morphologys.Add(morphology);
                await _context.SaveChangesAsync();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task Delete(int id_morphology)
        {
            // The nullable annotation marks that FirstOrDefaultAsync yields null for an unknown
            // id, and that case is handled just below.
            Kernel.Entities.Configuration.Micro.Morphology? morphology = await _context.Morphologys.Where(s => s.id_mic_morphology == id_morphology).FirstOrDefaultAsync();
            if (morphology is null)
            {
                throw new KernelNotFoundException();
            }
            _context.Morphologys.Remove(morphology);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Only id and name are projected, so the query reads just those columns.
        /// </summary>
        public async Task<List<MorphologyViewModel>> List() =>
            await _context.Morphologys.Select(s => new MorphologyViewModel
            {
                id_mic_morphology = s.id_mic_morphology,
                morphology = s.morphology
            }).ToListAsync();

        public async Task Update(MorphologyViewModel model)
        {
            Kernel.Entities.Configuration.Micro.Morphology? morphology = await _context.Morphologys.Where(s => s.id_mic_morphology == model.id_mic_morphology).FirstOrDefaultAsync();
            if (morphology is null)
            {
                throw new KernelNotFoundException();
            }
            // Only the name is changed, and the model's id picks which row is updated.
            morphology.morphology = model.morphology;
            await _context.SaveChangesAsync();
        }
    }
}
