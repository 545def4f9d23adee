/*
 * Maintains the site catalogue: create, list, rename and delete, with names stored uppercased.
 * Delete also removes every area recorded under the site, so through this service no area is left
 * pointing at a deleted site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.Sites;
using Microsoft.EntityFrameworkCore;
using Kernel.Data;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Domain.Exceptions;
using Kernel.Entities.Configuration.Micro;

namespace Kernel.Domain.Services.Micro;

public class SitesService : ISitesService
{
    private readonly DbContextKernel _context;

    public SitesService(DbContextKernel context)
    {
        _context = context;
    }

    public async Task<SitesViewModel> Create(CreateViewModel model)
    {
        try
        {
            // The name is uppercased, so "norte" is saved as "NORTE". Unlike area creation, no
            // lookup for an existing name is made first.
            Sites site = new()
            {
                name = model.name.ToUpper()
            };

            _context.Site.Add(site);
            await _context.SaveChangesAsync();

            // After saving, the generated id_mic_site is set on site, and the response reads it
            // from there.
            return new SitesViewModel
            {
                id_mic_site = site.id_mic_site,
                name = site.name
            };
        }
        catch (Exception)
        {
            // Any exception from the save becomes this conflict, so callers see the same message
            // whatever the cause.
            throw new KernelConflictException("Ocurrio un error al ingresar al sitio");
        }

    }

    public async Task<List<SitesViewModel>> List()
    {
        return await _context.Site.Select(s => new SitesViewModel
        {
            id_mic_site = s.id_mic_site,
            name = s.name
        }).ToListAsync();
    }

    public async Task Update(UpdateViewModel model)
    {
        Sites? d = await _context.Site.Where(s => s.id_mic_site == model.id_mic_site).FirstOrDefaultAsync();
        if (d is null)
        {
            throw new KernelNotFoundException("No se encontro el sitio");
        }
        d.name = model.name.ToUpper();

        await _context.SaveChangesAsync();
    }

    public async Task Delete(int id_mic_site)
    {
        Sites? eliminar = await _context.Site.Where(s => s.id_mic_site == id_mic_site).FirstOrDefaultAsync();
        if (eliminar is null)
        {
            throw new KernelNotFoundException();
        }

        // The site's areas are loaded and marked for removal before the site itself. The single
        // SaveChangesAsync below then commits all removals together. A site with no areas skips
        // the loop.
        var areas = await _context.SitesAreas.Where(x => x.id_mic_site == id_mic_site).ToListAsync();
        if (areas.Count > 0)
        {
            foreach (var area in areas)
            {
                _context.SitesAreas.Remove(area);
            }
        }

        _context.Site.Remove(eliminar);
        await _context.SaveChangesAsync();
    }
}
