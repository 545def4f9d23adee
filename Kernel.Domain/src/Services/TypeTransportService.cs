/*
 * Manages transport types in TypeTransports, each with a name, abbreviation and code, and reads
 * the preparations linked to a type through PreparationTypeTransports. Name uniqueness is checked
 * without regard to case before every insert and update, and the updated row may match itself.
 * Update and Delete first load the row by id and throw KernelNotFoundException when none exists.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.TypeTransports;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
  public class TypeTransportService : ITypeTransportService
  {
    private readonly DbContextKernel _context;

    public TypeTransportService(DbContextKernel context)
    {
      _context = context;
    }

    public async Task<List<TypeTransportViewModel>> List()
    {
      return await _context.TypeTransports.Select(t => new TypeTransportViewModel()
      {
        id_type_transport = t.id_type_transport,
        name = t.name,
        abbreviation = t.abbreviation,
        code = t.code
      }).ToListAsync();
    }

    public async Task<TypeTransportViewModel> Create(CreateViewModel model)
    {
      // A null name throws at this lowering, before either query runs.
      string name = model.name.ToLower();
      // Both sides are lowered, as in Update, so the check ignores case independently of
      // collation.
      if (await _context.TypeTransports.AnyAsync(t => t.name.ToLower() == name))
        throw new KernelConflictException();
      try
      {
        var newTypeTransport = new TypeTransport
        {
          name = model.name,
          abbreviation = model.abbreviation,
          code = model.code
        };

        _context.TypeTransports.Add(newTypeTransport);
        await _context.SaveChangesAsync();

        // Only the new id is returned. Name, abbreviation and code stay at their defaults in the
        // result.
        return new TypeTransportViewModel
        {
          id_type_transport = newTypeTransport.id_type_transport
        };
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public async Task Update(UpdateViewModel model)
    {
      var typeTransport = await _context.TypeTransports.FirstOrDefaultAsync(t => t.id_type_transport == model.id_type_transport);
      if (typeTransport is null)
        throw new KernelNotFoundException();

      string name = model.name.ToLower();
      var typeTransportSearch = await _context.TypeTransports.FirstOrDefaultAsync(t => t.name.ToLower() == name);

      // The search returns the first row with the lowered name. If that row is the one being
      // updated, the rename goes ahead; otherwise it conflicts.
      if (typeTransportSearch != null && typeTransportSearch.id_type_transport != typeTransport.id_type_transport)
        throw new KernelConflictException();

      // All three fields are overwritten from the model, so a caller must send the current values
      // for any fields it does not mean to change.
      typeTransport.name = model.name;
      typeTransport.abbreviation = model.abbreviation;
      typeTransport.code = model.code;

      await _context.SaveChangesAsync();
    }

    public async Task Delete(int id_type_transport)
    {
      var typeTransport = await _context.TypeTransports.FirstOrDefaultAsync(t => t.id_type_transport == id_type_transport);
      if (typeTransport == null)
        throw new KernelNotFoundException();

      _context.TypeTransports.Remove(typeTransport);
      await _context.SaveChangesAsync();
    }

    public async Task<List<PreparationsTypeTransportViewModel>> GetPreparations(int id_type_transport)
    {
      var typeTransport = await _context.TypeTransports.FirstOrDefaultAsync(t => t.id_type_transport == id_type_transport);

      // Preparations are filtered by the foreign key alone and projected to id, name and
      // abbreviation. A type with no linked preparations gives an empty list.
      var preparations = await _context.PreparationTypeTransports
      .Where(ptt => ptt.id_type_transport == id_type_transport)
      .Select(ptt => new PreparationsTypeTransportViewModel
      {
        id_preparation_type_transport = ptt.id_preparation_type_transport,
        name = ptt.name,
        abbreviation = ptt.abbreviation
      }).ToListAsync();

      return preparations;
    }
  }
}
