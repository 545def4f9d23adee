/*
 * Maintains departments and the links between a department and its specimens. Create rejects a
 * name that already exists in any letter case, stores the name upper-cased, and then adds one link
 * row per selected specimen. Update overwrites the department's fields. When specimens are sent,
 * it soft-retires every live link by stamping deleted_at, then revives or adds one link per
 * specimen sent. Delete removes the department row itself, and List returns all departments
 * ordered by name, each method working through the one context given to the constructor.
 */
using Kernel.Domain.DTO.Configuration.Departaments;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Exceptions;
using Kernel.Entities.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Kernel.Domain.Services
{
    public class DepartamentService: IDepartamentService
    {
        private readonly DbContextKernel _context;

        public DepartamentService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(DepartamentViewModel model)
        {
            // Verificamos primero que el nombre del departamento no exista
            if (await _context.Departaments.AnyAsync(s => s.name.ToUpper() == model.name.ToUpper()))
            {
                // Both sides are upper-cased before comparing, so a new name matches an existing
                // one in any letter case.
                throw new KernelConflictException();
            }

            try
            {
                // The name is stored upper-cased, the same form the duplicate check compares.
                var dep = new Departament()
                {
                    name = model.name.ToUpper(),
                    id_area = model.id_area,
                    use_consent = model.use_consent,
                };

                _context.Departaments.Add(dep);
                // This save makes the database assign dep.id_departament, which every link row
                // below needs.
                await _context.SaveChangesAsync();
           
                //Guardamos los especimenes
                foreach(var item in model.specimens)
                {
                    // Each item's value is a specimen id. The lookup skips ids already linked to
                    // this department, so repeated values yield one row: for example, values 3 and
                    // 3 add a single link.
                    var dep_specimen = await _context.DepartamentSpecimens.Where(x => x.id_departament == dep.id_departament)
                                                                            .Where(x => x.id_specimen == item.value).FirstOrDefaultAsync();
                    if (dep_specimen == null)
                    {
                        _context.DepartamentSpecimens.Add(new DepartamentSpecimen()
                        {
                            id_departament = dep.id_departament,
                            id_specimen = item.value
                        });
                        // Saving after each add lets the next lookup see the new row, which is how
                        // a repeated value is skipped.
                        await _context.SaveChangesAsync();
                    }
                }
                
            }catch (System.Exception e)
            {
                throw e;
            }
        }

        public async Task Delete(int id_departament)
        {
            var model = await _context.Departaments.Where(s => s.id_departament == id_departament)
                                                 .FirstOrDefaultAsync();

            if(model == null)
            {
                // An unknown id raises the domain not-found exception instead of doing nothing.
                throw new KernelNotFoundException();
            }

            // The department row is removed outright, unlike the soft retirement that Update
            // applies to specimen links.
            _context.Departaments.Remove(model);
            await _context.SaveChangesAsync();
        }

        public async Task<List<DepartamentViewModel>> List()
        {
            // use_consent may be null on the entity, and null is reported as false.
            var items = await _context.Departaments.OrderBy(x => x.name)
                                        .Select(x => new DepartamentViewModel
                                        {
                                            id_departament = x.id_departament,
                                            id_area = x.id_area,
                                            name = x.name,
                                            use_consent = x.use_consent ?? false
                                        }).ToListAsync();

            return items;
        }

        public async Task Update(DepartamentViewModel model)
        {
            var departament = await _context.Departaments.Where(s => s.id_departament == model.id_departament)
                                                        .FirstOrDefaultAsync();

            if(departament == null)
            {
                throw new KernelNotFoundException();
            }

            // Upper-casing here keeps stored names in the same form that Create uses.
            departament.name = model.name.ToUpper();
            departament.id_area = model.id_area;
            departament.use_consent = model.use_consent;

            // An empty specimen list leaves the existing links untouched; only a non-empty list
            // replaces them.
            if (model.specimens.Count() > 0)
            {
                // Eliminamos todos los registros de ese Departamento Specimen
                var specimens_shael_delete = _context.DepartamentSpecimens
                                                        .Where(spe => spe.id_departament == model.id_departament)
                                                        .Where(spe => spe.deleted_at == null);

                // Live links are retired by timestamp rather than removed. For example, with links
                // to specimens 1 and 2 and input [2, 5], both links are stamped, then 2 is revived
                // and 5 is added.
                foreach (var item in await specimens_shael_delete.ToListAsync())
                {
                    item.deleted_at = System.DateTime.Now;
                }

                // Writes the retirement stamps before the per-specimen lookups run.
                await _context.SaveChangesAsync();
                //Guardamos los nuevos especimenes
                foreach(var item in model.specimens)
                {
                    // This lookup does not filter on deleted_at: an existing row for the pair, retired
                    // just above or earlier, is made live again instead of adding a new row.
                    var dep_specimen = await _context.DepartamentSpecimens.Where(x => x.id_departament == departament.id_departament)
                                                                            .Where(x => x.id_specimen == item.value).FirstOrDefaultAsync();
                    if (dep_specimen == null)
                    {
                        _context.DepartamentSpecimens.Add(new DepartamentSpecimen()
                        {
                            id_departament = departament.id_departament,
                            id_specimen = item.value
                        });
                        // As in Create, saving each new row lets a repeated value in the list find
                        // that row instead of adding a second one.
                        await _context.SaveChangesAsync();
                    }
                    else
                    {
                        // Clears the stamp set above on the same tracked row; the final save
                        // writes this change.
                        dep_specimen.deleted_at = null;
                    }
                }
            }

            // Writes the department's field changes and any revived links, including the case
            // where no specimens were sent.
            await _context.SaveChangesAsync();
        }
    }
}
