/*
 * Reads the CFDI use catalogue from the injected Entity Framework Core context and returns it as
 * view models; the service only reads and never writes.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.UseCfdi;
using Kernel.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{

    public class UseCfdiService : IUseCfdiService
    {
        private readonly DbContextKernel _context;
        public UseCfdiService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// Listar usos de cfdi.
        /// </summary>
        /// <returns></returns>
        public async Task<List<UseCfdiViewModel>> List()
        {
            // Sorting by code is part of the database query and runs before the projection, so the
            // list comes back in code order, with both person flags copied from each row.
            List<UseCfdiViewModel> result = await _context.UseCfdi.OrderBy(u => u.code).Select(u => new UseCfdiViewModel
            {
                id_use_cfdi = u.id_use_cfdi,
                code = u.code,
                description = u.description,
                natural_person = u.natural_person,
                moral_person = u.moral_person
            }).ToListAsync();

            return result;
        }
    }
}
