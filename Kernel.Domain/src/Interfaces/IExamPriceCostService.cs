/*
 * Declares a paged listing of exam price costs for one rate, with optional search text and section
 * id both defaulting to null, and one combined create-or-update call.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.ExamPriceCost;
using Kernel.Domain.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IExamPriceCostService
    {
        Task<PageResult<ExamPriceCostViewModel>> List(IPaginationUtility pagination, int id_rate, string search = null, int? id_section = null);
        Task CreateUpdate(CreateUpdateExamPriceCostViewModel model);
    }
}
