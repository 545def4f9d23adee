/*
 * Declares return reason create, update and delete by id, and a list filtered by four flags that
 * all default to false, so List() passes none of them set.
 */
using Kernel.Domain.DTO.Configuration.ReturnReasons;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IReturnReasonService
    {
        Task Create(CreateViewModel model);
        Task Delete(int id_return_reason);
        Task<List<ReturnReasonViewModel>> List(bool is_sample = false, bool is_work_order = false, bool is_tracking = false, bool is_send = false);
        Task Update(UpdateViewModel model);
    }
}
