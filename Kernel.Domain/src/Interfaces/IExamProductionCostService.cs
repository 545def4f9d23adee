/*
 * Declares asynchronous production cost upkeep for exams; List is keyed by exam, and Delete and
 * Update both hand back a DetailViewModel while Create returns nothing.
 */
using Kernel.Domain.DTO.Configuration.ExamProductionCost;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IExamProductionCostService
    {
        Task Create(CreateViewModel model);
        Task<DetailViewModel> Delete(int id_exam_production_cost);
        Task<List<ExamProductionCostViewModel>> List(int id_exam);
        Task<DetailViewModel> Update(UpdateViewModel model);
    }
}
