/*
 * Keeps cultures and their links to bacteria, using one injected DbContextKernel for both the
 * Culture table and the CultureBacterium join table. Create and Update save the culture row before
 * touching join rows, because the join rows need its id. After that, every join row added or
 * removed is saved with its own SaveChangesAsync call. List fills each culture's bacteria with a
 * separate query per culture. When Update gets a bacteria list, it makes the stored links match
 * it, and when it gets null it leaves the links alone.
 */
using System;
using Kernel.Data;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.Micro.Cultures;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Micro;

namespace Kernel.Domain.Services.Micro
{
    public class CultureService : ICultureService
    {
        private readonly DbContextKernel _context;
        public CultureService(DbContextKernel context)
        {
            _context = context;
        }
        public async Task Create(CultureViewModel model)
        {
            // Both sides are uppercased, so "Maize" and "MAIZE" count as the same name, and the
            // conflict is thrown before anything is written.
            if (await _context.Cultures.AnyAsync(s => s.culture.ToUpper() == model.culture.ToUpper()))
            {
                throw new KernelConflictException("Ya existe un cultivo con este nombre");
            }
            try
            {
                Culture cultivo = new Culture()
                {
                    culture = model.culture
                };

                _context.Cultures.Add(cultivo);
                // Saving here makes the database assign cultivo.id_mic_culture, which each join
                // row below copies. The culture stays saved even if a later link insert throws.
                await _context.SaveChangesAsync();

                // Verificar si el campo bacterium de model no es nulo
                if (model.bacteriums is not null)
                {
                    // Ids in the list are not deduplicated here, and each one becomes its own
                    // CultureBacterium row with its own save.
                    foreach (var bacterium in model.bacteriums)
                    {
                        CultureBacterium bacteriaCultivo = new()
                        {
                            id_mic_culture = cultivo.id_mic_culture,
                            id_mic_bacterium = bacterium.id_mic_bacterium
                        };

                        _context.CultureBacteriums.Add(bacteriaCultivo);
                        await _context.SaveChangesAsync();
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task Delete(int id_culture)
        {
            // An unknown id throws KernelNotFoundException before anything is removed.
            Culture cultivo = await _context.Cultures.Where(s => s.id_mic_culture == id_culture).FirstOrDefaultAsync();
            if (cultivo is null)
            {
                throw new KernelNotFoundException();
            }
            _context.Cultures.Remove(cultivo);
            await _context.SaveChangesAsync();
        }

        public async Task<List<CultureViewModel>> List()
        {
            List<Culture> cultivos = await _context.Cultures.ToListAsync();
            // The projection fills only id and name, and the loop below sets bacteriums on each
            // item.
            List<CultureViewModel> cultivosViewModel = await _context.Cultures.Select(s => new CultureViewModel
            {
                id_mic_culture = s.id_mic_culture,
                culture = s.culture
            }).ToListAsync();
            foreach (var item in cultivosViewModel)
            {
                // Each culture gets its own query that joins Bacterium for the name, so three
                // cultures mean three of these queries. A culture with no links gets an empty list
                // rather than null.
                List<BacteriumViewModel> selBacteria = await _context.CultureBacteriums
                    .Include(x => x.Bacterium)
                    .Where(x => x.id_mic_culture == item.id_mic_culture)
                    .Select(x => new BacteriumViewModel
                    {
                        bacterium = x.Bacterium.bacterium,
                        id_mic_bacterium = x.id_mic_bacterium
                    })
                .ToListAsync();

                item.bacteriums = selBacteria;
            }

            return cultivosViewModel;
        }

        public async Task Update(CultureViewModel model)
        {
            Culture culture = await _context.Cultures.Where(s => s.id_mic_culture == model.id_mic_culture).FirstOrDefaultAsync();
            // This snapshot of the current links drives the removal pass, and the removal pass
            // changes the database but not this list.
            List<CultureBacterium> bacterias = await _context.CultureBacteriums.Where(s => s.id_mic_culture == model.id_mic_culture).ToListAsync();
            if (culture is null)
            {
                throw new KernelNotFoundException();
            }
            culture.culture = model.culture;
            // The rename is saved before the links are synced, so it stays even when bacteriums is
            // null or a later step throws.
            await _context.SaveChangesAsync();

            // Sin lista de bacterias en el modelo, los vínculos existentes se conservan
            if (model.bacteriums is null)
            {
                return;
            }

            // Eliminar bacterias que no se encuentran en la propiedad bacteria del modelo
            foreach (var item in bacterias)
            {
                // model.bacteriums is never null here; a null list returns before this pass.
                if (model.bacteriums.Where(x => x.id_mic_bacterium == item.id_mic_bacterium).FirstOrDefault() is null)
                {
                    // The row is fetched again by its own key, and the context returns the same
                    // tracked entity that was loaded above.
                    CultureBacterium cultureBacterium = await _context.CultureBacteriums.Where(x => x.id_mic_culture_bacterium == item.id_mic_culture_bacterium).FirstOrDefaultAsync();
                    _context.CultureBacteriums.Remove(cultureBacterium);
                    await _context.SaveChangesAsync();
                }
            }

            // For example, with stored links {1, 2} and model ids {2, 3}, the pass above removes
            // 1, this pass adds 3, and 2 is kept.
            foreach (var item in model.bacteriums)
            {
                // The lookup goes to the database each time and every add is saved at once. So if
                // an id appears twice in the model, the second lookup finds the row added for the
                // first one, and no second row is made.
                var existe = await _context.CultureBacteriums.Where(x => x.id_mic_bacterium == item.id_mic_bacterium)
                            .Where(x => x.id_mic_culture == model.id_mic_culture).FirstOrDefaultAsync();
                if (existe == null)
                {
                    CultureBacterium bacteriaCultivo = new()
                    {
                        id_mic_culture = culture.id_mic_culture,
                        id_mic_bacterium = item.id_mic_bacterium
                    };

                    _context.CultureBacteriums.Add(bacteriaCultivo);
                    await _context.SaveChangesAsync();
                }
            }
        }
    }
}
