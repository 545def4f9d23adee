/*
 * Declares asynchronous machine maintenance, a CSV upload carried in an UploadCsvModel, and API
 * variants with their own models.
 */
using Kernel.Domain.DTO.Apis.Machine;
using Kernel.Domain.DTO.Configuration.Machine;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IMachineService
    {
        Task Create(CreateViewModel model);
        Task Delete(int id_machine);
        Task<List<MachineViewModel>> List();
        Task Update(UpdateViewModel model);
        Task UploadCsvMachine(UploadCsvModel modelC);
        Task CreateAPI(MachineCreateViewApi model);
        Task UpdateAPI(UpdateViewModelAPI model);
        /// <summary>
        /// Takes an UpdateStatusMachineView model rather than an id.
        /// </summary>
        Task DeleteApi(UpdateStatusMachineView model);
    }
}
