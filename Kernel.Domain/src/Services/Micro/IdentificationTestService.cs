/*
 * Returns every identification test as id, name and description, with the projection running
 * inside the database query through the injected DbContextKernel. No filter or write is applied.
 */
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.Micro.IdentificationTests;
using Kernel.Domain.Interfaces.Micro;


namespace Kernel.Domain.Services.Micro
{
    public class IdentificationTestService : IIdentificationTestService
    {
        private readonly DbContextKernel _context;
        public IdentificationTestService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// No OrderBy is used, so the rows come back in whatever order the database gives.
        /// </summary>
        public async Task<List<IdentificationTestModel>> List() =>
            await _context.IdentificationTests.Select(x => new IdentificationTestModel
            {
                id_mic_identification_test = x.id_mic_identification_test,
                name = x.name,
                description = x.description
            }).ToListAsync();
    }
}
