/*
 * Looks up one additional record by id through Entity Framework Core and returns it, projected
 * into a view model, inside a list.
 */
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.DTO.Configuration.Additional;
using Kernel.Domain.Interfaces;
using Kernel.Data;
using System.Linq;

namespace Kernel.Domain.Services
{


    public class AdditionalService : IAdditionalService
    {
        private readonly DbContextKernel _context;
        public AdditionalService(DbContextKernel context)
        {
            _context = context;
        }
        public async Task<List<AdditionalViewModel>> List(int id_additional)
        {
            List<AdditionalViewModel> lista1 = new List<AdditionalViewModel>();
            // The projection runs in the query, so only these four columns are read;
            // FirstOrDefaultAsync yields null when no row has this id.
            AdditionalViewModel lista = await _context.Additionals
                .Where(x => x.id_additional == id_additional)
                .Select(x => new AdditionalViewModel //select for controller interaction
                {
                    id_additional = x.id_additional,
                    code = x.code,
                    name = x.name,
                    price = x.price,
                }).FirstOrDefaultAsync();
            // The result is added even when null, so the list always holds exactly one entry; id
            // 99 with no matching row gives a list containing one null.
            lista1.Add(lista);
            return lista1;
        }
    }
}
