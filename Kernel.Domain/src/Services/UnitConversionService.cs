/*
 * Stores directed conversion factors between pairs of units and applies them. A pair is keyed by
 * from-unit and to-unit in that order, and Create and Update reject a pair that another row
 * already has, so A to B and B to A are separate rows. The two ConvertUnit overloads look up the
 * same ordered pair: one only reports whether it exists, and the other multiplies a value by its
 * factor. GetLinkedUnits lists every to-unit reachable in one step from a given unit.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.UnitConversions;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
  public class UnitConversionService : IUnitConversionService
  {
    private readonly DbContextKernel _context;

    public UnitConversionService(DbContextKernel context)
    {
      _context = context;
    }

    public async Task<ResultCreateUnitConversionViewModel> Create(CreateViewModel model)
    {
      // Any existing row with the same from and to ids conflicts, and the factor is not compared.
      var searchUnitConversion = await _context.UnitConversions
      .Where(uc => uc.id_unit_from == model.id_unit_from)
      .Where(uc => uc.id_unit_to == model.id_unit_to)
      .FirstOrDefaultAsync();

      if (searchUnitConversion != null)
        throw new KernelConflictException();

      try
      {
        var newUnitConversion = new UnitConversion
        {
          id_unit_from = model.id_unit_from,
          id_unit_to = model.id_unit_to,
          conversion_factor = model.conversion_factor
        };

        _context.UnitConversions.Add(newUnitConversion);
        await _context.SaveChangesAsync();

        return new ResultCreateUnitConversionViewModel
        {
          id_unit_conversion = newUnitConversion.id_unit_conversion,
        };
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public async Task<List<UnitConversionViewModel>> List()
    {
      // UnitFrom and UnitTo are read inside the projection to supply the unit names and
      // abbreviations for each side.
      return await _context.UnitConversions.Include("UnitFrom").Include("UnitTo").Select(uc => new UnitConversionViewModel()
      {
        id_unit_conversion = uc.id_unit_conversion,
        id_unit_from = uc.id_unit_from,
        id_unit_to = uc.id_unit_to,
        name_unit_from = uc.UnitFrom.unit,
        name_unit_to = uc.UnitTo.unit,
        abbreviation_unit_from = uc.UnitFrom.abbreviation,
        abbreviation_unit_to = uc.UnitTo.abbreviation,
        conversion_factor = uc.conversion_factor
      }).ToListAsync();
    }

    public async Task Update(UpdateViewModel model)
    {
      var unitConversion = await _context.UnitConversions.FirstOrDefaultAsync(u => u.id_unit_conversion == model.id_unit_conversion);

      if (unitConversion is null)
        throw new KernelNotFoundException();

      var searchUnitConversion = await _context.UnitConversions
      .Where(uc => uc.id_unit_from == model.id_unit_from)
      .Where(uc => uc.id_unit_to == model.id_unit_to)
      .FirstOrDefaultAsync();

      // Keeping the row's own pair finds the row itself and passes. Moving it onto a pair held by
      // another conversion throws.
      if (searchUnitConversion != null && unitConversion.id_unit_conversion != searchUnitConversion.id_unit_conversion)
        throw new KernelConflictException();

      unitConversion.id_unit_from = model.id_unit_from;
      unitConversion.id_unit_to = model.id_unit_to;
      unitConversion.conversion_factor = model.conversion_factor;

      await _context.SaveChangesAsync();
    }

    public async Task Delete(int id_unit_conversion)
    {
      var unitConversion = await _context.UnitConversions.FirstOrDefaultAsync(u => u.id_unit_conversion == id_unit_conversion);

      if (unitConversion is null)
        throw new KernelNotFoundException();

      _context.UnitConversions.Remove(unitConversion);
      await _context.SaveChangesAsync();
    }

    public async Task<bool> ConvertUnit(int id_unit_from, int id_unit_to)
    {
      bool validacion = true;
      // Only the exact direction is checked, so a stored conversion from 2 to 1 does not make this
      // return true for 1 to 2.
      var unitConversion = await _context.UnitConversions
      .Where(uc => uc.id_unit_from == id_unit_from)
      .Where(uc => uc.id_unit_to == id_unit_to)
      .FirstOrDefaultAsync();

      if (unitConversion is null)
        validacion = false;

      return validacion;
    }

    public async Task<double> ConvertUnit(int id_unit_from, int id_unit_to, double value)
    {
      var unitConversion = await _context.UnitConversions
      .Where(uc => uc.id_unit_from == id_unit_from)
      .Where(uc => uc.id_unit_to == id_unit_to)
      .FirstOrDefaultAsync();

      // A missing pair throws KernelConflictException instead of returning a value.
      if (unitConversion is null)
        throw new KernelConflictException();

      // For example, a factor of 1000 for the pair and a value of 2.5 return 2500.
      return unitConversion.conversion_factor * value;
    }

    public async Task<List<UnitToViewModel>> GetLinkedUnits(int id_unit_from)
    {
      // Only rows whose from-unit matches are returned, so units reachable only through another
      // unit are not included.
      return await _context.UnitConversions.Include("UnitTo")
      .Where(u => u.id_unit_from == id_unit_from)
      .Select(uc => new UnitToViewModel
      {
        id_unit_to = uc.id_unit_to,
        name_unit_to = uc.UnitTo.unit,
        abbreviation_unit_to = uc.UnitTo.abbreviation
      })
      .ToListAsync();
    }
  }
}
