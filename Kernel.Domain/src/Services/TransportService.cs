/*
 * Lists, creates, updates and deletes transports kept as SamplingItems rows whose category id is
 * 3, mapping them to and from TransportView. Every query filters on that category, so rows of
 * other categories are never listed, matched by name or changed. Create and Update refuse a name
 * that another category-3 row already has, comparing lower-cased names. Each write ends with one
 * SaveChangesAsync on the injected context.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Transports;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
  public class TransportService : ITransportService
  {
    private readonly DbContextKernel _context;

    public TransportService(DbContextKernel context)
    {
      _context = context;
    }

    public async Task<List<TransportView>> List()
    {
      // The projection runs inside the query, so only the four mapped columns are read, and the id
      // is cast to int for the view.
      return await _context.SamplingItems.Where(x => x.id_sampling_items_category == 3).Select(x => new TransportView()
      {
        id_transport = (int)x.id_sampling_item,
        name = x.name,
        abbreviation = x.abbreviation,
        code = x.code,
      }).ToListAsync();
    }

    public async Task Create(TransportView model)
    {
      // A null name throws here before any query runs. The lowered name is matched against lowered
      // stored names, so names that differ only in case still conflict.
      string name = model.name.ToLower();
      if (await _context.SamplingItems.Where(x => x.id_sampling_items_category == 3).Where(t => t.name.ToLower() == name).FirstOrDefaultAsync() != null)
        throw new KernelConflictException();

      try
      {
        // Price, inventory and external id are set to 0, 1 and 0, and the category is set to 3 so
        // that the new row appears in List.
        var newTransport = new SamplingItem
        {
          name = model.name,
          abbreviation = model.abbreviation,
          code = model.code,
          price = 0,
          inventory = 1,
          id_external = 0,
          id_sampling_items_category = 3,
        };

        _context.SamplingItems.Add(newTransport);
        await _context.SaveChangesAsync();
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public async Task Update(TransportView model)
    {
      // Lookup is by id within category 3, so only transport ids are accepted
      // here.
      var transport = await _context.SamplingItems.Where(x => x.id_sampling_items_category == 3).Where(x => x.id_sampling_item == model.id_transport).FirstOrDefaultAsync();
      if (transport is null)
        throw new KernelNotFoundException();

      string name = model.name.ToLower();
      var transportSearch = await _context.SamplingItems.Where(x => x.id_sampling_items_category == 3).Where(t => t.name.ToLower() == name).FirstOrDefaultAsync();
      // The name search may find the row being updated, and that match is allowed. Renaming "Van"
      // to "VAN" passes, while taking another transport's name throws.
      if (transportSearch is not null && transportSearch.id_sampling_item != transport.id_sampling_item)
        throw new KernelConflictException("Ya existe un transporte con ese nombre");

      transport.name = model.name;
      transport.abbreviation = model.abbreviation;
      transport.code = model.code;

      await _context.SaveChangesAsync();
    }

    public async Task Delete(int id_transport)
    {
      // Like Update, deletion checks the category, so only a transport with this id is
      // removed.
      var transport = await _context.SamplingItems.FirstOrDefaultAsync(t => t.id_sampling_items_category == 3 && t.id_sampling_item == id_transport);

      if (transport == null)
        throw new KernelNotFoundException();

      _context.SamplingItems.Remove(transport);
      await _context.SaveChangesAsync();
    }
  }
}
