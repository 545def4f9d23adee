/*
 * Declares branch maintenance in two parallel sets: Create, Update, Delete and List with the
 * Configuration.Branches models, and CreateAPI, UpdateAPI, DeleteAPI and ListApi with the
 * Apis.BranchesApi ones. Every member returns a Task.
 */
using Kernel.Domain.DTO.Apis.BranchesApi;
using Kernel.Domain.DTO.Configuration.Branches;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IBranchService
    {
        Task Create(CreateViewModel model);
        Task Delete(int id_branch);
        Task<List<BranchViewModel>> List();
        Task<List<BranchCommercialLineViewModel>> ListBranchCommercialLine(int id_commercial_line);
        Task<BranchViewModel> GetBranchById(int id_branch);
        Task Update(UpdateViewModel model);
        Task<int> GetBranchesImcomplete();
        /// <summary>
        /// Takes an ASP.NET Core IFormFile, the file as posted in the request.
        /// </summary>
        Task UploadBranchCsv(IFormFile file);
        Task CreateAPI(CreateViewModelApi model);
        Task UpdateAPI(UpdateViewModelApi model);
        /// <summary>
        /// Keyed by a different id parameter than Delete, not by id_branch.
        /// </summary>
        Task DeleteAPI(int id_dalvetix_branch);
        Task<List<BranchViewModelApi>> ListApi();
        /// <summary>
        /// Returns the same BranchViewModelApi rows as ListApi.
        /// </summary>
        Task<List<BranchViewModelApi>> ListLocalStorage();
    }
}
