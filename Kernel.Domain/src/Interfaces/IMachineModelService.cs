/*
 * Declares machine model maintenance in two sets, plain and API, plus a table listing, a status
 * update and a lookup by branch; every member returns a Task.
 */
using Kernel.Domain.DTO.Apis.MachineModel;
using Kernel.Domain.DTO.Configuration.MachineModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IMachineModelService
    {
        /// <summary>
        /// Models are spelled with the full Configuration namespace, which binds them to that type
        /// although the Apis.MachineModel namespace is imported too; CreateAPI and UpdateAPI reuse
        /// these same models.
        /// </summary>
        Task Create(Kernel.Domain.DTO.Configuration.MachineModel.CreateViewModel model);
        Task Delete(int id_machine_model);
        Task Update(Kernel.Domain.DTO.Configuration.MachineModel.UpdateViewModel model);
        Task<List<MachineModelTableViewModel>> ListTable();
        /// <summary>
        /// Takes a branch id but returns GetMachineModelByCompanyModel rows.
        /// </summary>
        Task<List<Kernel.Domain.DTO.Configuration.MachineModel.GetMachineModelByCompanyModel>> GetMachineModelByBranchModel(int id_branch);
        Task<List<MachineModelViewModel>> List();
        Task CreateAPI(Kernel.Domain.DTO.Configuration.MachineModel.CreateViewModel model);
        Task DeleteAPI(int id_dalvetix_machine_model);
        Task UpdateAPI(Kernel.Domain.DTO.Configuration.MachineModel.UpdateViewModel model);
        Task UpdateStatusAPI(UpdateStatus model);
        Task<List<MachineModelViewModelApi>> ListApi();
    }
}
