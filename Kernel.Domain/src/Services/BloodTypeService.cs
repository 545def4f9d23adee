/*
 * Reads every blood type row and projects each into a ListBloodTypeViewModel with its id and
 * label. The Select is part of the query, so only those two columns are fetched.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.BloodType;
using Kernel.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class BloodTypeService : IBloodTypeService
    {
        private readonly DbContextKernel _context;

        public BloodTypeService(DbContextKernel context)
        {
            _context = context;
        }
        public async Task<List<ListBloodTypeViewModel>> List()
        {
            var list = await _context.BloodType.Select(b => new ListBloodTypeViewModel
            {
                id_blood_type = b.id_blood_type,
                blood_type = b.blood_type,
            }).ToListAsync();
            return list;
        }
    }
}
