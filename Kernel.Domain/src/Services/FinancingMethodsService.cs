/*
 * Reads the financing methods through the Entity Framework context and returns them sorted by name
 * as view models that carry only the name and id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.FinancingMethods;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Kernel.Data;
using System.Linq;
using Newtonsoft.Json;
using System;
namespace Kernel.Domain.Services
{
    public class FinancingMethodsService : IFinancingMethodsService
    {
        private readonly DbContextKernel _context;

        public FinancingMethodsService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task<List<FinancingMethodsViewModel>> List()
        {
            // Sorting and projection are part of the database query, so only the name and id
            // columns are fetched; an empty table gives an empty list, not null.
            return await _context
                            .FinancingMethods
                            .OrderBy(f => f.name)
                            .Select(f => new FinancingMethodsViewModel
                                        {
                                            name = f.name,
                                            id_financing_methods = f.id_financing_methods    
                                        }).ToListAsync();
            
        }
    }
}
