/*
 * Declares one asynchronous call, ListCommercialBranch, which takes no arguments and returns
 * CommercialBranchViewModel rows.
 */
using Kernel.Domain.DTO.Configuration.CommercialLine;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ICommercialLineService
    {
        Task<List<CommercialBranchViewModel>> ListCommercialBranch();
    }
}
