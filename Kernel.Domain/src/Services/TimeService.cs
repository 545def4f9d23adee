/*
 * Creates, lists, renames and deletes time records in the Times set of the database context passed
 * to the constructor. Names are stored upper-cased, and Create and Update compare upper-cased
 * names, so "Noon" and "NOON" clash and raise a conflict exception. Delete and Update raise a
 * not-found exception when no row has the given id. Each change is written with SaveChangesAsync
 * on the shared context.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Time;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services;

public class TimeService : ITimeService
{
    private readonly DbContextKernel _context;

    public TimeService(DbContextKernel context)
    {
        _context = context;
    }

    public async Task Create(CreateViewModel model)
    {
        var time = await _context.Times.Where(x => x.name.ToUpper() == model.name.ToUpper()).FirstOrDefaultAsync();
        if (time != null)
        {
            throw new KernelConflictException("Ya existe el tiempo que deseas agregar");
        }

        try
        {
            Kernel.Entities.Configuration.Time newTime = new Kernel.Entities.Configuration.Time()
            {
                name = model.name.ToUpper(),
            };
            _context.Times.Add(newTime);
            await _context.SaveChangesAsync();
        }
        catch (Exception e)
        {
            // Any failure while adding or saving is reported as a conflict, and the original
            // exception is dropped.
            throw new KernelConflictException("Ocurrio un error al guardar el tiempo");
        }
    }

    public async Task Delete(int id_time)
    {
        var deletedTime = await _context.Times.Where(x => x.id_time == id_time).FirstOrDefaultAsync();
        if (deletedTime == null)
        {
            throw new KernelNotFoundException("No se encontro el tiempo que seleccionaste");
        }

        _context.Times.Remove(deletedTime);
        await _context.SaveChangesAsync();
    }

    public async Task<List<TimeViewModel>> List()
    {
        var times = await _context.Times.Select(t => new TimeViewModel()
        {
            id_time = t.id_time,
            name = t.name
        }).ToListAsync();
        return times;
    }

    public async Task Update(UpdateTimeViewModel model)
    {
        var updatedTime =  await _context.Times.Where(t => t.id_time == model.id_time).FirstOrDefaultAsync();
        var time = await _context.Times.Where(t => t.name.ToUpper() == model.name.ToUpper()).FirstOrDefaultAsync();

        if (updatedTime != null)
        {
            // A name match on the record being renamed itself is allowed, so keeping the same name
            // or changing only its case passes.
            if (time != null && updatedTime.id_time != time.id_time)
            {
                throw new KernelConflictException("Ya existe un tiempo con el mismo nombre");
            }
        }
        else
        {
            throw new KernelNotFoundException("No se encontro el tiempo seleccionado");
        }

        // updatedTime was loaded through the context, so setting its name and then saving writes
        // the change.
        updatedTime.name = model.name.ToUpper();
        await _context.SaveChangesAsync();
    }
}
