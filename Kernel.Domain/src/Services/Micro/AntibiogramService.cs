/*
 * Manages antibiogram records and their links to antibiotics through one shared database context.
 * Create rejects a name that already exists, ignoring case. It then saves the antibiogram first so
 * that its generated id can be copied into each link row. Update rewrites the name and flag,
 * deletes links whose antibiotic is no longer in the model, then adds the missing links with a
 * position number. List and GetAntibiogramFromBacterium load antibiograms first, then run a
 * separate query per antibiogram to fill in its antibiotics. Delete removes the antibiogram row by
 * id.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Micro.Antibiograms;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Entities.Configuration.Micro;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services.Micro
{
    /// <summary>
    /// Clase AntibiogramService
    /// </summary>
    public class AntibiogramService : IAntibiogramService
    {
        private readonly DbContextKernel _context;

        public AntibiogramService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// Metodo que crea un antibiograma
        /// </summary>
        /// <param name="model">modelo antibiograma</param>
        /// <returns></returns>
        public async Task Create(AntibiogramViewModel model)
        {
            // Both sides are upper-cased before comparing, so "Amp" and "AMP" count as the same
            // name. A clash throws a conflict before anything is written.
            bool exist = await _context.Antibiograms.AnyAsync(s => s.antibiogram.ToUpper() == model.antibiogram.ToUpper());

            if (exist)
            {
                throw new KernelConflictException("Ya existe un antibiograma con este nombre");
            }

            try
            {
                Antibiogram antibiogram = new Antibiogram
                {
                    antibiogram = model.antibiogram,
                    is_cim = model.is_cim
                };

                _context.Antibiograms.Add(antibiogram);
                // This save must come before the loop, because the database assigns
                // id_mic_antibiogram on insert and every link row below copies that value.
                await _context.SaveChangesAsync();

                // Each link is saved with its own SaveChangesAsync call. Links created here get no
                // order value, unlike those added in Update.
                foreach (AntibioticViewModel antibiotic in model.antibiotics)
                {
                    AntibiogramAntibiotic antibiogram_antibiotic = new AntibiogramAntibiotic
                    {
                        id_mic_antibiogram = antibiogram.id_mic_antibiogram,
                        id_mic_antibiotic = antibiotic.id_mic_antibiotic,
                    };

                    _context.AntibiogramAntibiotics.Add(antibiogram_antibiotic);
                    await _context.SaveChangesAsync();
                }              
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Metodo que elimina un antibiograma
        /// </summary>
        /// <param name="id_antibiogram">id_antibiogram</param>
        /// <returns></returns>
        public async Task Delete(int id_antibiogram)
        {
            // An unknown id throws not-found instead of silently doing nothing.
            Antibiogram? antibiogram = await _context.Antibiograms.Where(s => s.id_mic_antibiogram == id_antibiogram).FirstOrDefaultAsync();

            if (antibiogram == null)
            {
                throw new KernelNotFoundException();
            }

            // No link rows are removed explicitly here; only the antibiogram entity is marked for
            // removal.
            _context.Antibiograms.Remove(antibiogram);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Metodo que retorna una lista de antibiogramas
        /// </summary>
        /// <returns></returns>
        public async Task<List<AntibiogramViewModel>> List()
        {
            // This first query loads every antibiogram without its antibiotics. The loop below
            // then issues one more query per antibiogram, so N antibiograms cost N+1 round trips.
            List<AntibiogramViewModel> antibiogramas = await _context.Antibiograms.Select(s => new AntibiogramViewModel()
            {
                id_mic_antibiogram = s.id_mic_antibiogram,
                antibiogram = s.antibiogram,
                is_cim = s.is_cim
            }).ToListAsync();

            foreach (var item in antibiogramas)
            {
                // Antibiotic fields are read through each link's navigation. There is no OrderBy,
                // so the stored order column does not sort the result.
                List<AntibioticViewModel> antibiotics = await _context.AntibiogramAntibiotics.Include(x => x.Antibiotic).Where(x => x.id_mic_antibiogram == item.id_mic_antibiogram).Select(x => new AntibioticViewModel()
                {
                    antibiotic = x.Antibiotic.antibiotic,
                    id_mic_antibiotic = x.Antibiotic.id_mic_antibiotic,
                    id_mic_antibiotic_group = x.Antibiotic.id_mic_antibiotic_group
                }).ToListAsync();

                item.antibiotics = antibiotics;
            }

            return antibiogramas;
        }

        /// <summary>
        /// Metodo que actualiza un antibiograma
        /// </summary>
        /// <param name="model">modelo antibiograma</param>
        /// <returns></returns>
        public async Task Update(AntibiogramViewModel model)
        {
            Antibiogram? antibiogram = await _context.Antibiograms.Where(s => s.id_mic_antibiogram == model.id_mic_antibiogram).FirstOrDefaultAsync();
            // The links are loaded before the null check, so this query also runs for an unknown
            // id and simply returns an empty list.
            List<AntibiogramAntibiotic> antibiotics = await _context.AntibiogramAntibiotics.Where(x => x.id_mic_antibiogram == model.id_mic_antibiogram).ToListAsync();

            if (antibiogram == null)
            {
                throw new KernelNotFoundException();
            }

            antibiogram.antibiogram = model.antibiogram;
            antibiogram.is_cim = model.is_cim;
            await _context.SaveChangesAsync();

            // Removal pass: any stored link whose antibiotic id is absent from model.antibiotics
            // is deleted. For example, stored {1,2,3} with model {2,4} removes the links for 1 and
            // 3.
            foreach (AntibiogramAntibiotic item in antibiotics)
            {
                if (model.antibiotics.Where(x => x.id_mic_antibiotic == item.id_mic_antibiotic).FirstOrDefault() == null)
                {
                    // This looks the row up again by its own key. The same row is already tracked
                    // from the earlier list, so the context can return that instance.
                    AntibiogramAntibiotic? antibiogram_antibiotic = await _context.AntibiogramAntibiotics.Where(x => x.id_mic_antibiogram_antibiotic == item.id_mic_antibiogram_antibiotic).FirstOrDefaultAsync();

                    _context.AntibiogramAntibiotics.Remove(antibiogram_antibiotic);
                    await _context.SaveChangesAsync();
                }
            }

            // The counter is the 1-based position of each antibiotic in model.antibiotics and
            // advances for every item, but only new links store it. Example: model {2,4} with 2
            // already linked gives the new link for 4 order 2, while 2 keeps its old order.
            var counterAntibiotic = 1;
            foreach (AntibioticViewModel item in model.antibiotics)
            {
                // The filter matches both antibiotic and antibiogram, so an antibiotic already
                // linked to this antibiogram is skipped.
                var check = await _context.AntibiogramAntibiotics.Where(x => x.id_mic_antibiotic == item.id_mic_antibiotic).Where(x => x.id_mic_antibiogram == model.id_mic_antibiogram).FirstOrDefaultAsync();
                if (check == null)
                {
                    var antibiogram_antibiotic = new AntibiogramAntibiotic
                    {
                        id_mic_antibiogram = antibiogram.id_mic_antibiogram,
                        id_mic_antibiotic = item.id_mic_antibiotic,
                        order = counterAntibiotic
                    };

                    _context.AntibiogramAntibiotics.Add(antibiogram_antibiotic);
                    await _context.SaveChangesAsync();
                }

                counterAntibiotic++;
            }
        }
        /// <summary>
        /// Metodo que retorna los antibiogramas asignados a una bacteria
        /// </summary>
        /// <param name="id_mic_bacterium"></param>
        /// <returns></returns>
        public async Task<List<AntibiogramViewModel>> GetAntibiogramFromBacterium(int id_mic_bacterium)
        {
            // This starts from the bacterium's link rows rather than from all antibiograms. An
            // unknown bacterium yields an empty list, and the loop below fills antibiotics the
            // same way List does.
            var antibiogramas = await _context.BacteriumAntibiograms.Where(x => x.id_mic_bacterium == id_mic_bacterium).Include(x => x.Antibiogram).Select(x => new AntibiogramViewModel()
            {
                antibiogram = x.Antibiogram.antibiogram,
                is_cim = x.Antibiogram.is_cim,
                id_mic_antibiogram = x.Antibiogram.id_mic_antibiogram
            }).ToListAsync();

            foreach (var item in antibiogramas)
            {
                List<AntibioticViewModel> antibiotics = await _context.AntibiogramAntibiotics.Include(x => x.Antibiotic).Where(x => x.id_mic_antibiogram == item.id_mic_antibiogram).Select(x => new AntibioticViewModel()
                {
                    antibiotic = x.Antibiotic.antibiotic,
                    id_mic_antibiotic = x.Antibiotic.id_mic_antibiotic,
                    id_mic_antibiotic_group = x.Antibiotic.id_mic_antibiotic_group
                }).ToListAsync();

                item.antibiotics = antibiotics;
            }

            return antibiogramas;
        }
    }
}
