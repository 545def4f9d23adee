using Kernel.Data;
using Kernel.Domain.DTO.Configuration.TypeRates;
using Kernel.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Read-only catalog of rate types (the table Rate.TypeRates points at); it only lists them.
    /// </summary>
    public class TypeRateService : ITypeRateService
    {
        private readonly DbContextKernel _context;

        public TypeRateService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task<List<TypeRateViewModel>> List()
        {
            return await _context.TypeRates.OrderBy(t => t.name).Select(t => new TypeRateViewModel
            {
                id_type_rate = t.id_type_rate,
                name = t.name,
                abbreviation = t.abbreviation
            }).ToListAsync();
        }
    }
}
