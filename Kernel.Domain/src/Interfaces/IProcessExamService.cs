/*
 * Declares the work-order processing operations: listing work orders by NIM or from a NIM range,
 * listing one order's profiles and exams, removing validations from a list or from one exam or
 * profile, and authorizing several work orders for a user.
 */
using Kernel.Domain.DTO.Configuration.ProcessExam;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IProcessExamService
    {
        Task<List<ResultWorkOrders>> ListNims(GetListNim model);
        Task<ListProfilesAndExams> ListProfileAndExams(int id_work_order);
        Task RemoveValidation(List<ListRemoveValidation> model, int id_work_order, int id_user);
        Task RemoveValidationFromExamOrProfile(int id_work_order_exam, int id_user);
        Task Authorized(List<int> work_orders, int id_user);
        Task<List<ResultWorkOrders>> ListNimsFromRangeNim(DataFromRangeNim2 model);
    }
}
