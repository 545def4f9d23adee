/*
 * Declares asynchronous pay method maintenance and a list call.
 */
using Kernel.Domain.DTO.Configuration.PayMethod;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IPayMethodService
    {
        Task Create(CreateViewModel model);
        Task Delete(int id_pay_method);
        /// <summary>
        /// Called with no arguments, List passes visibility_work_order as true and
        /// visibility_invoice as false.
        /// </summary>
        Task<List<PayMethodViewModel>> List(bool visibility_work_order = true, bool visibility_invoice = false);
        Task Update(UpdateViewModel model);
    }
}
