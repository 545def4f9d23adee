/*
 * Declares asynchronous upkeep of exam entries that link a branch, a destination branch and an
 * exam; an entry is deleted by those three ids together rather than by one row id.
 */
using Kernel.Domain.DTO.Configuration.ExamBranchesMaquila;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IExamBranchesMaquilaService
    {
        Task CreateOrUpdate(Kernel.Domain.DTO.Configuration.ExamBranchesMaquila.CreateViewModel model);
        Task Delete(int id_branch, int id_branch_destination, int id_exam);
        Task<List<ListExamsBranches>> ListExamsBranch(int id_brach);
    }
}
