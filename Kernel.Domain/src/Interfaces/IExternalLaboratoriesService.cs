/*
 * Declares asynchronous external laboratory maintenance plus lookups of a laboratory's information
 * and tests, all keyed by id_external_laboratory where an id is taken.
 */
using Kernel.Domain.DTO.Configuration.ExternalLaboratories;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IExternalLaboratoriesService
    {
        Task Create(CreateViewModel model);
        Task Delete(int id_external_laboratory);
        Task<List<ExternalLaboratoriesViewModel>> List();
        Task Update(UpdateViewModel model);
        Task<ExternalLaboratoriesViewModel> GetInformationLaboratory(int id_external_laboratory);
        Task<List<ListExamsModel>> GetTestExternalLaboratory(int id_external_laboratory);
        /// <summary>
        /// Takes a whole list of ListExternalTest entries in one call.
        /// </summary>
        Task CreateOrUpdateRanges(List<ListExternalTest> model);
        /// <summary>
        /// An exam is removed from a laboratory by the pair of laboratory id and price id.
        /// </summary>
        Task DeleteExamExternalLaboratory(int id_external_laboratory, int id_price);
    }
}
