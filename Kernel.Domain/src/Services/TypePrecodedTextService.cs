/*
 * Keeps the precoded text types, each holding only an id and a name, with list, create, rename and
 * delete operations on the TypePrecodedTexts set. Create and Update both reject a name already
 * used by another row, ignoring case. Update and Delete throw KernelNotFoundException when the id
 * is absent.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.TypePrecodedTexts;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
  public class TypePrecodedTextService : ITypePrecodedTextService
  {
    private readonly DbContextKernel _context;

    public TypePrecodedTextService(DbContextKernel context)
    {
      _context = context;
    }

    public async Task<List<TypePrecodedTextViewModel>> List()
    {
      return await _context.TypePrecodedTexts.Select(t => new TypePrecodedTextViewModel()
      {
        id_type_precoded_text = t.id_type_precoded_text,
        name = t.name
      }).ToListAsync();
    }

    public async Task<TypePrecodedTextViewModel> Create(CreateViewModel model)
    {
      // Lowering the name here throws on a null name before the database is touched.
      string name = model.name.ToLower();
      // Both sides are lowered, so "Urine" and "urine" conflict.
      if (await _context.TypePrecodedTexts.AnyAsync(t => t.name.ToLower() == name))
        throw new KernelConflictException();
      try
      {
        var newTypePrecodedText = new TypePrecodedText
        {
          name = model.name
        };

        _context.TypePrecodedTexts.Add(newTypePrecodedText);
        await _context.SaveChangesAsync();

        // Only the id is filled in. It is read after SaveChangesAsync so that the key generated by
        // the database is present.
        return new TypePrecodedTextViewModel
        {
          id_type_precoded_text = newTypePrecodedText.id_type_precoded_text,
        };
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public async Task Update(UpdateViewModel model)
    {
      var typePrecodedText = await _context.TypePrecodedTexts.FirstOrDefaultAsync(t => t.id_type_precoded_text == model.id_type_precoded_text);
      if (typePrecodedText is null)
        throw new KernelNotFoundException();

      string name = model.name.ToLower();
      // Same comparison as Create, both sides lowered.
      var typePrecodedTextSearch = await _context.TypePrecodedTexts.FirstOrDefaultAsync(t => t.name.ToLower() == name);

      // A match on the same id is the row itself, so a change of case alone, such as "blood" to
      // "Blood", is accepted.
      if (typePrecodedTextSearch != null && typePrecodedTextSearch.id_type_precoded_text != typePrecodedText.id_type_precoded_text)
        throw new KernelConflictException();

      typePrecodedText.name = model.name;
      await _context.SaveChangesAsync();
    }

    public async Task Delete(int id_type_precoded_text)
    {
      var typePrecodedText = await _context.TypePrecodedTexts.FirstOrDefaultAsync(t => t.id_type_precoded_text == id_type_precoded_text);
      if (typePrecodedText == null)
        throw new KernelNotFoundException();

      // Remove only marks the tracked entity, and the row is deleted when SaveChangesAsync runs.
      _context.TypePrecodedTexts.Remove(typePrecodedText);
      await _context.SaveChangesAsync();
    }
  }
}
