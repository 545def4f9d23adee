/*
 * Declares asynchronous exam method operations: list, create, update and delete, the methods of
 * one exam, switching the default method, and linking methods to machines through
 * AppCodeMethodView.
 */
using Kernel.Domain.DTO.Configuration.ExamMethods;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IExamMethodService
    {
        Task<List<ExamMethodViewModel>> List();
        Task<ResultCreateExamMethodViewModel> Create(CreateViewModel model);
        /// <summary>
        /// AddExamMethodMachine and UpdateExamMethodMachine take and return the same
        /// AppCodeMethodView type.
        /// </summary>
        Task<AppCodeMethodView> AddExamMethodMachine(AppCodeMethodView model);
        Task<AppCodeMethodView> UpdateExamMethodMachine(AppCodeMethodView model);
        Task Update(UpdateViewModel model);
        Task Delete(int id_exam_method);
        Task<List<ExamMethodViewModel>> MethodsFromExam(int id_exam);
        Task ChangeDefaultMethod(int id_exam_method);
        /// <summary>
        /// Keyed by an app code method id, not an exam method id.
        /// </summary>
        Task AddMethodExam(int id_app_code_method);
    }
}
