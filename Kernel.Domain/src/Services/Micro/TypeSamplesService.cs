/*
 * Maintains the sample-type catalogue: create, list, update, delete, and a name search that
 * returns id/name pairs as generic components. Create and Update uppercase both name and
 * abbreviation, and SearchTypeSample relies on that by uppercasing its query before matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.TypeSamples;
using Microsoft.EntityFrameworkCore;
using Kernel.Data;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Domain.Exceptions;
using Kernel.Entities.Configuration.Micro;

namespace Kernel.Domain.Services.Micro;

public class TypeSamplesService : ITypeSamplesService
{
    private readonly DbContextKernel _context;

    public TypeSamplesService(DbContextKernel context)
    {
        _context = context;
    }

    public async Task<TypeSamplesViewModel> Create(CreateViewModel model)
    {
        try
        {
            // Name and abbreviation are both uppercased. origin is not assigned here or in Update,
            // and List is the only method that reads it.
            TypeSamples tsample = new()
            {
                name = model.name.ToUpper(),
                abbreviation = model.abbreviation.ToUpper()
            };

            _context.TypeSamples.Add(tsample);
            await _context.SaveChangesAsync();

            // SaveChangesAsync has filled the generated id_mic_type_sample, which the response
            // copies.
            return new TypeSamplesViewModel
            {
                id_mic_type_sample = tsample.id_mic_type_sample,
                name = tsample.name,
                abbreviation = tsample.abbreviation
            };
        }
        catch (Exception)
        {
            // Any failure during the save is reported as this conflict, and the original exception
            // is dropped.
            throw new KernelConflictException("Ocurrio un error al ingresar al sitio");
        }

    }

    public async Task<List<TypeSamplesViewModel>> List()
    {
        return await _context.TypeSamples.Select(s => new TypeSamplesViewModel
        {
            id_mic_type_sample = s.id_mic_type_sample,
            name = s.name,
            abbreviation = s.abbreviation,
            origin = s.origin
        }).ToListAsync();
    }

    public async Task Update(UpdateViewModel model)
    {
        TypeSamples? d = await _context.TypeSamples.Where(s => s.id_mic_type_sample == model.id_mic_type_sample).FirstOrDefaultAsync();
        if (d is null)
        {
            throw new KernelNotFoundException("No se encontro el sitio");
        }
        // Only name and abbreviation are overwritten; an unknown id has already raised
        // KernelNotFoundException.
        d.name = model.name.ToUpper();
        d.abbreviation = model.abbreviation.ToUpper();

        await _context.SaveChangesAsync();
    }

    public async Task Delete(int id_mic_type_sample)
    {
        TypeSamples? eliminar = await _context.TypeSamples.Where(s => s.id_mic_type_sample == id_mic_type_sample).FirstOrDefaultAsync();
        if (eliminar is null)
        {
            throw new KernelNotFoundException();
        }

        // Only the type row is removed. Unlike SitesService.Delete, no related rows are loaded or
        // removed first.
        _context.TypeSamples.Remove(eliminar);
        await _context.SaveChangesAsync();
    }

    public async Task<List<SearchTypeSample>> SearchTypeSample(string query)
    {
        // Stored names are uppercase, so the query is uppercased to match. For example "orina"
        // becomes "ORINA" and finds every name containing that text.
        return await _context.TypeSamples.Where(s => s.name.Contains(query.ToUpper())).Select(s => new SearchTypeSample
        {
            id_component = s.id_mic_type_sample,
            component = s.name
        }).ToListAsync();
    }
}
