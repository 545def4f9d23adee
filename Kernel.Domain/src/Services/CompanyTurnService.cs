/*
 * Reads all company turn rows from the kernel context, sorted by name, and turns each into a view
 * model with only its id, code and name.
 */
using Kernel.Domain.DTO.Configuration.CompanyTurn;
using Kernel.Domain.Interfaces;
using Kernel.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class CompanyTurnService : ICompanyTurnService
    {
        private readonly DbContextKernel _context;

        public CompanyTurnService(DbContextKernel context) => _context = context;
        
        public async Task<List<CompanyTurnViewModel>> List()
        {
            // The projection runs inside the query, so only these three columns are read from the
            // database.
            return await _context.CompanyTurn.OrderBy(ct => ct.name).Select(ct => new CompanyTurnViewModel
            {
                id_company_turn = ct.id_company_turn,
                code = ct.code,
                name = ct.name
            }).ToListAsync();
        }
    }
}
