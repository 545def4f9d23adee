/*
 * Manages preparation type transport records in the kernel database, with methods to list, create,
 * update and delete them. Every method works through the injected context, and each write is saved
 * at once with SaveChangesAsync. Create and Update keep names unique regardless of letter case by
 * throwing KernelConflictException on a clash. Update and Delete throw KernelNotFoundException
 * when the id has no row.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.PreparationTypeTransports;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services;

public class PreparationTypeTransportService : IPreparationTypeTransportService
{
    private readonly DbContextKernel _context;

    public PreparationTypeTransportService(DbContextKernel context)
    {
        _context = context;
    }

    /// <summary>
    /// Projects each row straight into the view model inside the query, taking the transport type
    /// name from the related TypeTransport through its navigation.
    /// </summary>
    public async Task<List<PreparationTypeTransportViewModel>> List() =>
    await _context.PreparationTypeTransports
        .Select(p => new PreparationTypeTransportViewModel
        {
            id_preparation_type_transport = p.id_preparation_type_transport,
            id_type_transport = p.id_type_transport,
            name_type_transport = p.TypeTransport.name,
            name = p.name,
            abbreviation = p.abbreviation
        }).ToListAsync();

    public async Task<PreparationTypeTransportViewModel> Create(CreateViewModel model)
    {
        // Names are compared after lowering both sides, so "Cold" blocks a new "COLD".
        bool exists = await _context.PreparationTypeTransports.AnyAsync(p => p.name.ToLower() == model.name.ToLower());

        if (exists)
        {
            throw new KernelConflictException();
        }

        try
        {
            PreparationTypeTransport newPreparationTypeTransport = new PreparationTypeTransport
            {
                id_type_transport = model.id_type_transport,
                name = model.name,
                abbreviation = model.abbreviation
            };

            _context.PreparationTypeTransports.Add(newPreparationTypeTransport);
            await _context.SaveChangesAsync();

            // Only the id is filled in here, read after SaveChangesAsync so that it holds the key
            // the save produced.
            return new PreparationTypeTransportViewModel
            {
                id_preparation_type_transport = newPreparationTypeTransport.id_preparation_type_transport
            };
        }
        catch (Exception e)
        {

            throw e;
        }

    }

    public async Task Update(UpdateViewModel model)
    {
        PreparationTypeTransport preparationTypeTransport = await _context.PreparationTypeTransports.FirstOrDefaultAsync(p => p.id_preparation_type_transport == model.id_preparation_type_transport);

        if (preparationTypeTransport == null)
        {
            throw new KernelNotFoundException();
        }

        PreparationTypeTransport itemExists = await _context.PreparationTypeTransports.FirstOrDefaultAsync(t => t.name.ToLower() == model.name.ToLower());

        // A name match on the row being edited is allowed, so renaming record 5 from "Cold" to
        // "COLD" passes, while the same rename clashes if record 7 is named "cold".
        if (itemExists != null && itemExists.id_preparation_type_transport != preparationTypeTransport.id_preparation_type_transport)
        {
            throw new KernelConflictException();
        }
        preparationTypeTransport.id_type_transport = model.id_type_transport;
        preparationTypeTransport.name = model.name;
        preparationTypeTransport.abbreviation = model.abbreviation;

        // The edited entity came from a tracking query, so saving writes the changed fields back.
        await _context.SaveChangesAsync();
    }

    public async Task Delete(int id_preparation_type_transport)
    {
        PreparationTypeTransport preparationTypeTransport = await _context.PreparationTypeTransports.FirstOrDefaultAsync(p => p.id_preparation_type_transport == id_preparation_type_transport);

        if (preparationTypeTransport == null)
        {
            throw new KernelNotFoundException();
        }

        _context.PreparationTypeTransports.Remove(preparationTypeTransport);
        await _context.SaveChangesAsync();
    }
}
