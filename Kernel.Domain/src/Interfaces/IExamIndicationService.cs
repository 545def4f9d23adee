/*
 * Declares asynchronous exam indication maintenance: create, update, delete, find by id, two list
 * calls and a bulk update from an uploaded IFormFile. The Create and Update models are written
 * with their full namespace.
 */
using Kernel.Domain.DTO.Configuration.ExamIndications;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IExamIndicationService
    {
        Task Create(Kernel.Domain.DTO.Configuration.ExamIndications.CreateViewModel model);
        Task Delete(int id_exam_indication);
        Task<FindById> FindIndication(int id_exam_indication);
        Task<List<ExamIndicationViewModel>> ListExamIndications();
        /// <summary>
        /// Filters by a query string and returns SearchIndicationsViewModel rows, unlike
        /// ListExamIndications, which takes no filter.
        /// </summary>
        Task<List<SearchIndicationsViewModel>> ListIndications(string query);
        Task Update(Kernel.Domain.DTO.Configuration.ExamIndications.UpdateViewModel model);
        Task MassiveUpdtae(IFormFile file);
    }
}
