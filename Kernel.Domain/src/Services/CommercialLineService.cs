/*
 * Builds a two-level list of id and text nodes: each commercial line that is not soft-deleted
 * becomes a node showing its short name, and its branches that are not soft-deleted become its
 * leaf children. A single query through the injected DbContextKernel does all of the work.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.CommercialLine;
using Kernel.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// The commercial lines with their branches as a tree (AgreementService.GetInformationAgreementById marks the
    /// branches of an agreement in it).
    /// </summary>
    public class CommercialLineService : ICommercialLineService
    {
        private readonly DbContextKernel _context;

        public CommercialLineService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task<List<CommercialBranchViewModel>> ListCommercialBranch()
        {
            // Both levels order by id, and a deleted line drops out together with all its
            // branches, even those not deleted themselves.
            return await _context.CommercialLine.Where(c => c.deleted_at == null).OrderBy(c => c.id_commercial_line)
                .Select(c => new CommercialBranchViewModel
                {
                    id = c.id_commercial_line,
                    text = c.short_name,
                    children = c.Branches.Where(b => b.deleted_at == null).OrderBy(b => b.id_branch)
                        .Select(b => new ListBranchesViewModel { id = b.id_branch, text = b.name, isLeaf = true }).ToList()
                }).ToListAsync();
        }
    }
}
