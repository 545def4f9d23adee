/*
 * Declares asynchronous department maintenance: create, update, delete by id_departament, and
 * list, with one DepartamentViewModel type serving both create and update.
 */
using Kernel.Domain.DTO.Configuration.Departaments;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IDepartamentService
    {
        Task Create(DepartamentViewModel model);
        Task Delete(int id_departament);
        Task<List<DepartamentViewModel>> List();
        Task Update(DepartamentViewModel model);
    }
}
