/*
 * Manages areas that belong to a site: create, list for one site or all, update and delete, each
 * working directly on the SitesAreas set. Names are stored uppercased, and Create relies on that
 * to find an area with the same name in the same site before inserting. Update and Delete look the
 * row up by id first and raise KernelNotFoundException when it is absent.
 */
using Kernel.Domain.DTO.Configuration.SitesAreas;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Entities.Configuration;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services.Micro;

public class SitesAreasService : ISiteAreasService
{
    private readonly DbContextKernel _context;

    public SitesAreasService(DbContextKernel context)
    {
        _context = context;
    }

    public async Task<SitesAreasViewModel> Create(CreateViewModel model)
    {
        try
        {
            // Both sides are uppercased, so "Lab" and "LAB" in the same site count as one area,
            // while the same name under another site does not match.
            SitesAreas? v = await _context.SitesAreas.Where(x => x.id_mic_site == model.id_mic_site && x.name.ToUpper() == model.name.ToUpper()).FirstOrDefaultAsync();
            // Only a missing match inserts. An existing area is returned as it is rather than
            // raising an error, so repeating the call adds no second row.
            if (v is null)
            {
                SitesAreas sAreas = new()
                {
                    id_mic_site = model.id_mic_site,
                    name = model.name.ToUpper()
                };

                _context.SitesAreas.Add(sAreas);
                await _context.SaveChangesAsync();

                // SaveChangesAsync fills the generated id_mic_site_area on sAreas, which is why
                // the response is built after saving.
                return new SitesAreasViewModel
                {
                    id_mic_site_area = sAreas.id_mic_site_area,
                    id_mic_site = sAreas.id_mic_site,
                    name = sAreas.name
                };
            }
            return new SitesAreasViewModel
            {
                id_mic_site_area = v.id_mic_site_area,
                id_mic_site = v.id_mic_site,
                name = v.name
            };
        }
        catch (Exception)
        {
            // Any failure in the lookup or the save, not only a duplicate, surfaces as this
            // exception and the original one is dropped.
            throw new KernelConflictException("Ocurrio un error al ingresar el área");
        }

    }

    public async Task<List<SitesAreasViewModel>> List(int id_mic_site)
    {
        return await _context.SitesAreas.Where(s => s.id_mic_site == id_mic_site).Select(s => new SitesAreasViewModel
        {
            id_mic_site_area = s.id_mic_site_area,
            id_mic_site = s.id_mic_site,
            name = s.name
        }).ToListAsync();
    }

    public async Task<List<SitesAreasViewModel>> List()
    {
        return await _context.SitesAreas.Select(s => new SitesAreasViewModel
        {
            id_mic_site_area = s.id_mic_site_area,
            id_mic_site = s.id_mic_site,
            name = s.name
        }).ToListAsync();
    }

    public async Task Update(UpdateViewModel model)
    {
        SitesAreas? d = await _context.SitesAreas.Where(s => s.id_mic_site_area == model.id_mic_site_area).FirstOrDefaultAsync();
        if (d is null)
        {
            throw new KernelNotFoundException("No se encontro el área");
        }

        // The site is overwritten as well as the name, so an update can move the area to another
        // site.
        d.id_mic_site = model.id_mic_site;
        d.name = model.name.ToUpper();

        await _context.SaveChangesAsync();
    }

    public async Task Delete(int id_mic_site_area)
    {
        SitesAreas? d = await _context.SitesAreas.Where(s => s.id_mic_site_area == id_mic_site_area).FirstOrDefaultAsync();
        if (d is null)
        {
            // An unknown id raises the exception without a message.
            throw new KernelNotFoundException();
        }

        _context.SitesAreas.Remove(d);
        await _context.SaveChangesAsync();
    }
}
