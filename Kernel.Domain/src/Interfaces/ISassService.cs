/*
 * Declares four queries that all take the same DataModel: two answer a ResponseViewModel and two a
 * ResponsePatientSample.
 */
using Kernel.Domain.DTO.Configuration.Sass;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ISassService
    {
        Task<ResponseViewModel> GetDataFromNim(DataModel model);
        Task<ResponsePatientSample> GetDataFromPatient(DataModel model);
        Task<ResponseViewModel> GetWorkOrder(DataModel model);
        Task<ResponsePatientSample> getListPatientSample(DataModel model);
    }
}
