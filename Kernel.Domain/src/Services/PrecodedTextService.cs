/*
 * Maintains precoded texts grouped by type, each with a per-type display position, plus the set of
 * texts an analyte can use through its analyte-precoded-text link. Create appends a new text after
 * the highest position in its type. ListOrderPrecodedText returns a type's texts as an ordered
 * list, and UpdateListOrderPrecodedText renumbers texts from such a list. CreateOrUpdateAvailables
 * makes a link's available texts match a given set, and ListPrecodedTextFromAnalyte reads them
 * back for an analyte. Writes are saved at once through the injected context.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.PrecodedTexts;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class PrecodedTextService: IPrecodedTextService
    {
        private readonly DbContextKernel _context;
        public PrecodedTextService(DbContextKernel context)
        {
            _context = context;
        }
        public async Task<List<PrecodedTextViewModel>> List()
        {
            // The type name comes through the TypePrecodedText navigation inside Select, which the
            // query translates into a join, so no Include is needed.
            return await _context.PrecodedTexts.OrderBy(p=>p.order_precoded_text).OrderBy(p=>p.id_type_precoded_text).Select( p => new PrecodedTextViewModel {
                id_precoded_text = p.id_precoded_text,
                id_type_precoded_text = p.id_type_precoded_text,
                type_name = p.TypePrecodedText.name,
                text = p.text,
            }).ToListAsync();
        }

        public async Task<List<PrecodedTextViewModel>> GetFromTypePrecodedText(int id_type_precoded_text)
        {
            // Only texts of the requested type are returned in position order, and type_name is
            // left unset, unlike in List.
            return await _context.PrecodedTexts.OrderBy(pt=>pt.order_precoded_text).Where(pt=>pt.id_type_precoded_text == id_type_precoded_text).Select(pt=> new PrecodedTextViewModel
            {
                id_precoded_text = pt.id_precoded_text,
                id_type_precoded_text = pt.id_type_precoded_text,
                text = pt.text
            }).ToListAsync();
        }

        public  async Task<PrecodedTextViewModel> Create(CreateViewModel model)
        {
            model.text.ToLower();
            try
            {
                // The new position follows the highest existing one in the same type: if that
                // type's last text has position 4, the new one gets 5, and an empty type starts at
                // 1.
                var last_text = await _context.PrecodedTexts.Where(x => x.id_type_precoded_text == model.id_type_precoded_text).OrderByDescending(x => x.order_precoded_text).FirstOrDefaultAsync();
                var order = 1;
                if (last_text != null)
                {
                    order = last_text.order_precoded_text + 1;
                }

                var newPrecodedText = new PrecodedText
                {
                    id_type_precoded_text = model.id_type_precoded_text,
                    text = model.text,
                    order_precoded_text = order
                };

                _context.PrecodedTexts.Add(newPrecodedText);
                await _context.SaveChangesAsync();
                // The database-generated key is set on the entity by SaveChangesAsync, and only
                // that key is returned to the caller.
                return new PrecodedTextViewModel
                {
                    id_precoded_text = newPrecodedText.id_precoded_text
                };
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task Update(UpdateViewModel model)
        {
            var precoded_text = await _context.PrecodedTexts.FirstOrDefaultAsync(p => p.id_precoded_text == model.id_precoded_text);

            if (precoded_text == null)
            {
                throw new KernelNotFoundException();
            }

            var text = model.text.ToLower();
            // The duplicate lookup searches every type, comparing the lowercased input with stored
            // text exactly; finding the row being edited itself is not a conflict.
            var text_exist = await _context.PrecodedTexts.FirstOrDefaultAsync(p => p.text == text);

            if (text_exist != null && text_exist.id_precoded_text != precoded_text.id_precoded_text)
            {
                throw new KernelConflictException();
            }

            // The type may change here while order_precoded_text is kept, so the text takes its
            // old position number into the new type's sequence.
            precoded_text.id_type_precoded_text = model.id_type_precoded_text;
            precoded_text.text = model.text;
            await _context.SaveChangesAsync();

        }

        public async Task Delete(int id_precoded_text)
        {
            var precoded_text = await _context.PrecodedTexts.FirstOrDefaultAsync(p => p.id_precoded_text == id_precoded_text);

            if (precoded_text == null)
            {
                throw new KernelNotFoundException();
            }

            _context.PrecodedTexts.Remove(precoded_text);
            await _context.SaveChangesAsync();
        }

        public async Task<List<ChangeOrderPrecodedText>> ListOrderPrecodedText(int id_type_precoded_text)
        {
            // In the returned items, id holds the position rather than a key; id_precoded_text
            // holds the key that UpdateListOrderPrecodedText looks up.
            var list = await _context.PrecodedTexts.OrderBy(p=>p.order_precoded_text).Where(p => p.id_type_precoded_text == id_type_precoded_text).Select(p => new ChangeOrderPrecodedText
            {
                id = p.order_precoded_text,
                id_precoded_text = p.id_precoded_text,
                title = p.text
            }).ToListAsync();
            return list;
        }

        public async Task UpdateListOrderPrecodedText(int id_type_precoded_text, List<ChangeOrderPrecodedText> model)
        {
            // The type id is only checked against zero here; the rows renumbered below are found
            // by their own ids, whatever type they belong to.
            if (id_type_precoded_text == 0)
            {
                throw new KernelNotFoundException("El id del texto precodificado no puede ser un cero");
            }
            if(model.Count() == 0)
            {
                throw new KernelNotFoundException("No hay elementos en la lista de textos precodificados");
            }
            // Positions follow list order starting at 1: a list with ids 7, 3, 9 gives 7 position
            // 1, 3 position 2 and 9 position 3.
            var order = 1;
            foreach(var item in model)
            {
                var pt = await _context.PrecodedTexts.Where(x => x.id_precoded_text == item.id_precoded_text).FirstOrDefaultAsync();
                if(pt != null)
                {
                    pt.order_precoded_text = order;

                    // Each position change is saved separately, so an error partway through leaves
                    // the earlier items already renumbered.
                    await _context.SaveChangesAsync();
                }
              
                // The counter also advances for ids not found, so in the example above, if id 3
                // were missing, id 9 would still get position 3.
                order++;
            }
        }

        public async Task CreateOrUpdateAvailables(CreateOrUpdateAvailable model)
        {
            // The link's stored rows become the incoming set. Stored rows whose text id is absent
            // from model.list_availables are deleted, and incoming ids with no stored row are
            // added. An empty incoming list therefore deletes every available row for the link.
            var availables = await _context.AnalytePrecodedTextAvailables.Where(x => x.id_analyte_precoded_text == model.id_analyte_precoded_text).ToListAsync();
            var list_remove = new List<AnalytePrecodedTextAvailable>();

            foreach (var item in availables)
            {
                if(model.list_availables.Where(x=>x.id_precoded_text == item.id_precoded_text).FirstOrDefault() == null){
                    list_remove.Add(item);
                }
            }

            _context.AnalytePrecodedTextAvailables.RemoveRange(list_remove);
            // Removals are saved before the additions are collected, so the existence checks below
            // run against the table after the deletions.
            await _context.SaveChangesAsync();


            var list_add = new List<AnalytePrecodedTextAvailable>();
            foreach(var item in model.list_availables)
            {
                // Each incoming id costs one query, which finds rows that are already stored and
                // skips them instead of adding them again.
                var available = await _context.AnalytePrecodedTextAvailables.Where(x=> x.id_analyte_precoded_text == model.id_analyte_precoded_text).Where(x=>x.id_precoded_text == item.id_precoded_text).FirstOrDefaultAsync();
                if(available == null)
                {
                    available = new AnalytePrecodedTextAvailable
                    {
                        id_analyte_precoded_text = model.id_analyte_precoded_text,
                        id_precoded_text = item.id_precoded_text
                    };
                    list_add.Add(available);
                }
            }

            _context.AnalytePrecodedTextAvailables.AddRange(list_add);
            await _context.SaveChangesAsync();
        }

        public async Task<List<PrecodedTextViewModel>> ListPrecodedTextFromAnalyte(int id_analyte)
        {
            var lista = new List<PrecodedTextViewModel>();

            var analyte = await _context.Analytes.Where(x => x.id_analyte == id_analyte).FirstOrDefaultAsync();
            // Only the first link found for the analyte is used; with no link, an empty list is
            // returned.
            var analyte_precoded_text = await _context.AnalytePrecodedTexts.Where(x=> x.id_analyte == id_analyte).FirstOrDefaultAsync();
            if (analyte_precoded_text != null)
            {
                var availables = await _context.AnalytePrecodedTextAvailables.Where(x => x.id_analyte_precoded_text == analyte_precoded_text.id_analyte_precoded_text).ToListAsync();
              

                foreach(var item in availables)
                {
                    // Each available row loads its text with a separate query, so the number of
                    // queries grows with the number of available texts.
                    var pt = await _context.PrecodedTexts.Where(x=>x.id_precoded_text == item.id_precoded_text).FirstOrDefaultAsync();

                    var pre = new PrecodedTextViewModel
                    {
                        id_precoded_text = item.id_precoded_text,
                        text = pt.text,
                        id_type_precoded_text = pt.id_type_precoded_text
                    };
                    lista.Add(pre);
                }
            
            }
            return lista;
        }
    }
}
